/*
 * Keeps a Lightstreamer session for one lobby user and turns its pushed updates into typed .NET
 * events. Connect builds the client with the user token and a derived password, registers five
 * adapter subscriptions, connects, and starts a one-minute timer that sends heartbeat and
 * last-active-session messages and calls connect() again while disconnected. Each adapter is first
 * subscribed through a per-user bootstrap item; its update supplies item and field names, and the
 * handler swaps in a subscription with those names and the adapter's item listener. Item listeners
 * pass each field through LightstreamerParser, deserialize JSON and raise events for points, mini
 * games, free rounds, jackpots, announcements, power bar and sign-off. The isLSConnected flag, set
 * by the status listener, gates reconnection, heartbeats and power bar requests.
 */
using System;
using System.Linq;
using System.Dynamic;
using System.Threading;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Security.Cryptography;
using RestSharp;
using Newtonsoft.Json;
using com.lightstreamer.client;
using System.Security.Policy;
using Belrevel.Lobby.Helpers;
using Client.Lightstreamer;
using Belrevel.Lobby.Model;
using System.Web;
using Belrevel.Lobby.LSService;

namespace Belrevel.Lobby
{
    public class LSServiceHandler : IDisposable
    {
        /// <summary>
        /// Created in Connect and null until then, which is why Dispose and the send methods check
        /// it.
        /// </summary>
        private LightstreamerClient lsClient;

        public event Action<LSService.AnnouncementData> OnAnnouncementAction;
        public event Action<LSService.PointData,long> OnPointAction;
        public event Action<LSService.MiniGameProcessData> OnMiniGameAction;
        public event Action<LSService.MiniGameProcessData> OnFreeRoundAction;
        /// <summary>
        /// OnJackpotAction gets the lobby jackpot's timeout as a float and its point;
        /// OnInGameJackpotAction gets names, timeouts and points of every other jackpot as parallel
        /// arrays.
        /// </summary>
        public event Action<float,long> OnJackpotAction;
        public event Action<string[], int[], Int64[]> OnInGameJackpotAction;
        /// <summary>
        /// Raised with an empty string when the server ends the session, or with a user-facing
        /// message for direct session events.
        /// </summary>
        public event Action<string> OnSignOffAction;
        public event Action<LSService.PowerBarData> OnPowerBarProgressAction;
        public event Action<LSService.PowerBarData> OnPowerBarNextStageAction;

        /// <summary>
        /// Used as the LS user, inside every bootstrap item name and in heartbeat and
        /// last-active-session messages.
        /// </summary>
        private string token;
        /// <summary>
        /// Written by the status listener and read by the timer callback, which runs on a
        /// thread-pool thread.
        /// </summary>
        private bool isLSConnected;
        private HashSet<String> subscribedAdapters = new HashSet<String>();

        /// <summary>
        /// Created by StartService; fires first after one minute and then every minute.
        /// </summary>
        private Timer timer;

        public LSServiceHandler() { }

        /// <summary>
        /// Clears event subscribers so no further callbacks reach them, then unsubscribes,
        /// disconnects and stops the timer.
        /// </summary>
        public void Dispose()
        {
            OnAnnouncementAction = null;
            OnPointAction = null;
            OnJackpotAction = null;
            OnInGameJackpotAction = null;
            OnSignOffAction = null;
            OnMiniGameAction = null;
            OnPowerBarProgressAction = null;

            // Nothing to release on the client when Connect was never called.
            if (lsClient != null)
            {
                foreach(var subscription in lsClient.Subscriptions)
                {
                    lsClient.unsubscribe(subscription);
                }
                lsClient.disconnect();
            }

            if (timer != null)
            {
                // Disposing the timer stops heartbeats and the reconnect attempts made in
                // StartService.
                timer.Dispose();
            }
        }

        /// <summary>
        /// Must run before the timer-driven messages can work, since it stores the token they use,
        /// creates the client and starts the timer.
        /// </summary>
        public void Connect(string serverAddress, string token, string sessionHash, LightstreamerConfig lsConfig)
        {
            Logger.Info(string.Format("Client Version {0}", LightstreamerClient.LIB_VERSION));

            // Set before the client is created so its log output goes through this provider.
            LightstreamerClient.setLoggerProvider(new Log4NetLoggerProviderWrapper());
            this.token = token;

            lsClient = new LightstreamerClient(serverAddress, LSStatic.AdapterSet);
            lsClient.connectionDetails.User = token;   //LS_user field is for identify user in LS server
            // See GetLSPassword for how the password is built from token, session hash and
            // signature.
            lsClient.connectionDetails.Password = GetLSPassword(token, sessionHash, lsConfig.LSSignature); //LS_password field is for validate user
            lsClient.connectionOptions.RetryDelay = lsConfig.LSRetryDelayTime;
            lsClient.connectionOptions.FirstRetryMaxDelay = lsConfig.LSFirstRetryMaxTime; //LS wait time for the connection
            lsClient.connectionOptions.StalledTimeout = lsConfig.LSStalledTimeout; //Check if data is stall , client will disconnect after that time.
            lsClient.connectionOptions.ReconnectTimeout = lsConfig.LSReconnectTimeout; //Check if sever is down, client will disconnect after that time
            
            var clientListener = new LSClientListener();
            clientListener.OnServerError += ClientListener_OnServerError;
            clientListener.OnServerStatusChange += ClientListener_OnServerStatusChange;
            lsClient.addListener(clientListener);
            // Subscriptions are registered before connect(), so they are part of the session once
            // it opens rather than waiting for a connected status.
            AddSubscription(lsConfig.LSSnapshot);

            lsClient.connect();
            // The timer starts as soon as connect() is requested, not when the session is
            // confirmed; its first tick comes a minute later.
            StartService(lsConfig);
        }

        /// <summary>
        /// Registers the five adapters in one pattern: an item listener for decoded updates,
        /// wrapped in a bootstrap subscription by GetAdapterSubscription. Direct, request and power
        /// bar use LSStatic.ModeDistinct; jackpot and broadcast use ModeMerge.
        /// </summary>
        private void AddSubscription(string snapShot)
        {
            //Direct Subscription
            var directSubscriptionListener = new ItemSubscriptionListener();
            directSubscriptionListener.OnItemUpdate += DirectSubscriptionListener_OnItemUpdate;
            Subscription directSubscription = GetAdapterSubscription(token, LSStatic.AdapterDirect, LSStatic.ModeDistinct, snapShot, directSubscriptionListener);
            lsClient.subscribe(directSubscription);

            //Jackpot Subscription
            var jackpotSubscriptionListener = new ItemSubscriptionListener();
            jackpotSubscriptionListener.OnItemUpdate += JackpotSubscriptionListener_OnItemUpdate;
            Subscription jackpotSubscription = GetAdapterSubscription(token, LSStatic.AdapterJackpot, LSStatic.ModeMerge, snapShot, jackpotSubscriptionListener);
            lsClient.subscribe(jackpotSubscription);

            //Broadcast Subscription
            var broadcastSubscriptionListener = new ItemSubscriptionListener();
            broadcastSubscriptionListener.OnItemUpdate += BroadcastSubscriptionListener_OnItemUpdate;
            Subscription broadcastSubscription = GetAdapterSubscription(token, LSStatic.AdapterBroadcast, LSStatic.ModeMerge, snapShot, broadcastSubscriptionListener);
            lsClient.subscribe(broadcastSubscription);
            //Request Subscription

            var requestSubscriptionListener = new ItemSubscriptionListener();
            requestSubscriptionListener.OnItemUpdate += RequestSubscriptionListener_OnItemUpdate;
            Subscription requestSubscription = GetAdapterSubscription(token, LSStatic.AdapterRequest, LSStatic.ModeDistinct, snapShot, requestSubscriptionListener);
            lsClient.subscribe(requestSubscription);

            //Power Bar Subscription
            var powerbarSubscriptionListener = new ItemSubscriptionListener();
            powerbarSubscriptionListener.OnItemUpdate += PowerBarSubscriptionListener_OnItemUpdate;
            Subscription powerbarSubscription = GetAdapterSubscription(token, LSStatic.AdapterPowerBar, LSStatic.ModeDistinct, snapShot, powerbarSubscriptionListener);
            lsClient.subscribe(powerbarSubscription);
        }

        private void StartService(LightstreamerConfig lsConfig)
        {
            DateTime heartBeatRun = DateTime.Now;    // Heartbeat is sent each first beginning
            DateTime lastActivesessionRun = DateTime.Now;  //Last active session is sent each first beginning

            // Both due times start at Now, so the first tick that finds the session connected and
            // fully subscribed sends both messages.
            timer = new Timer(o =>
            {
                DateTime now = DateTime.Now;
                // Ticks that find any subscription not yet subscribed skip both messages; with no
                // subscriptions All returns true.
                var isSubscribedAll = lsClient.Subscriptions.All(s => s.Subscribed);
                if (isLSConnected)
                {
                    if (isSubscribedAll)
                    {
                        //Send Heartbeat every interval
                        if (now >= heartBeatRun)
                        {
                            SendHeartBeat(token);
                            // The due time advances from the previous due time, not from now, so
                            // at most one heartbeat goes per tick. Example: interval 120000 ms,
                            // ticks at 60 s and 120 s send (due moves to 120 s, then 240 s), the
                            // tick at 180 s does not.
                            heartBeatRun = heartBeatRun.AddMilliseconds(lsConfig.LSHeatBeatSequenceTime);
                        }

                        if (now >= lastActivesessionRun)
                        {
                            SetLastActiveSession(token);
                            lastActivesessionRun = lastActivesessionRun.AddMilliseconds(lsConfig.LSLastActiveSessionInterval);
                        }
                    }

                }

                //Connect again when was not connected.
                if (!isLSConnected)
                {
                    // Any tick with the flag false calls connect() again, including ticks before
                    // the first connection has been reported.
                    lsClient.connect();
                }

            }, null, 60000, 60000);
        }

        /// <summary>
        /// Each field is decoded with the power bar adapter's rules and, when non-blank, read as
        /// LSPowerBarData JSON and raised as progress; blank fields are skipped.
        /// </summary>
        void PowerBarSubscriptionListener_OnItemUpdate(IDictionary<string, string> itemUpdate)
        {
            foreach (var keyValuePair in itemUpdate)
            {
                string value = LightstreamerParser.GetInstance().deserializeData(LSStatic.AdapterPowerBar, keyValuePair.Key, keyValuePair.Value);
                Logger.Info("PowerBarSubscriptionListener_OnItemUpdate | " + keyValuePair.Key+" | "+value);
                if (!String.IsNullOrWhiteSpace(value))
                {
                    LSPowerBarData data = JsonConvert.DeserializeObject<LSPowerBarData>(value);
                    PowerBarSubscriptionListener_OnPowerBarProgressData(data);
                }
            }
        }

        /// <summary>
        /// Non-blank decoded fields go to RequestSubscriptionListener_OnData as raw text because
        /// replies are not always JSON.
        /// </summary>
        void RequestSubscriptionListener_OnItemUpdate(IDictionary<string, string> itemUpdate)
        {
            foreach (var keyValuePair in itemUpdate)
            {
                string value = LightstreamerParser.GetInstance().deserializeData(LSStatic.AdapterRequest, keyValuePair.Key, keyValuePair.Value);
                Logger.Info("RequestSubscriptionListener_OnItemUpdate | " + keyValuePair.Key + " | " + value);
                if (!String.IsNullOrWhiteSpace(value))
                {
                    RequestSubscriptionListener_OnData(value);
                }
            }
        }

        /// <summary>
        /// Non-blank decoded fields are read as DirectSubscriptionMessage and dispatched by their
        /// Type.
        /// </summary>
        private void DirectSubscriptionListener_OnItemUpdate(IDictionary<string, string> itemUpdate)
        {
            foreach (var keyValuePair in itemUpdate)
            {
                string value = LightstreamerParser.GetInstance().deserializeData(LSStatic.AdapterDirect, keyValuePair.Key, keyValuePair.Value);
                Logger.Info("DirectSubscriptionListener_OnItemUpdate | " + keyValuePair.Key + " | " + value);
                if (!String.IsNullOrWhiteSpace(value))
                {
                    DirectSubscriptionMessage data = JsonConvert.DeserializeObject<DirectSubscriptionMessage>(value);
                    DirectSubscriptionListener_OnMessageAction(data);
                }
            }
        }

        /// <summary>
        /// Unlike the other handlers this one does not log fields; messages without a Data part are
        /// dropped.
        /// </summary>
        private void BroadcastSubscriptionListener_OnItemUpdate(IDictionary<string, string> itemUpdate)
        {
            foreach (var keyValuePair in itemUpdate)
            {
                string value = LightstreamerParser.GetInstance().deserializeData(LSStatic.AdapterBroadcast, keyValuePair.Key, keyValuePair.Value);
                if (!String.IsNullOrWhiteSpace(value))
                {
                    BroadcastSubscriptionMessage data = JsonConvert.DeserializeObject<BroadcastSubscriptionMessage>(value);
                    if (data != null && data.Data != null)
                    {
                        BroadcastSubscriptionListener_OnMessageAction(data.Data);
                    }
                }
            }
        }

        /// <summary>
        /// Collects every non-blank field of one update into one list so both jackpot events are
        /// raised at most once per update; an empty list is still passed on.
        /// </summary>
        private void JackpotSubscriptionListener_OnItemUpdate(IDictionary<string, string> itemUpdate)
        {
            var jackpotDatas = new List<LSJackpotData>();
            foreach (var keyValuePair in itemUpdate)
            {
                string value = LightstreamerParser.GetInstance().deserializeData(LSStatic.AdapterJackpot, keyValuePair.Key, keyValuePair.Value);
                if (!String.IsNullOrWhiteSpace(value))
                {
                    jackpotDatas.Add(JsonConvert.DeserializeObject<LSJackpotData>(value));
                }
            }
            JackpotSubscriptionListener_OnJackpotAction(jackpotDatas);
        }

        private void RequestSubscriptionListener_OnData(string value)
        {
            Console.WriteLine(value);
            LSService.RequestSubscriptionMessage response;
            // Replies come either as JSON or as "status==code==data" text. A missing code is 0 and
            // missing data null. The data part is kept as parsed JSON if it parses, otherwise as
            // the raw string.
            if (!StringHelper.TryParseJson<RequestSubscriptionMessage>(value, out response))
            {
                //Request does not return MessageData Structure
                var message = value.Split(new[] { "==" }, StringSplitOptions.RemoveEmptyEntries);
                // Example: "1==7==abc" gives status "1", code 7 and data "abc" when it does not
                // parse as JSON. Empty pieces are removed, so "==7" yields only ["7"], making
                // status "7" and code 0.
                object data;
                int code;
                response = new RequestSubscriptionMessage()
                {
                    ResponseStatus = message[0],
                    RequestCode = message.Length > 1 && int.TryParse(message[1], out code) ? code : 0,
                    Data = message.Length < 3 ? null : StringHelper.TryParseJson<object>(message[2], out data) ? data : message[2]
                };
            }

            // Data is read through its name and point members, so a reply with this code must
            // carry them; OCode is left null.
            if (response.RequestCode == LSStatic.NextPowerBarLevelCode)
            {
                var powerBarData = new LSService.PowerBarData
                {
                    OCode = null,
                    Key = (string)response.Data.name,
                    Value = (long)response.Data.point,
                };
                OnPowerBarNextStageAction?.Invoke(powerBarData);
            }

            // Checked separately from the code test above, so one reply can raise both events.
            if ("-1" == response.ResponseStatus)
            {
                lsClient.disconnect();
                OnSignOffAction?.Invoke(String.Empty);//Session expired , must sign in again
            }
        }

        private void PowerBarSubscriptionListener_OnPowerBarProgressData(LSPowerBarData powerBarData)
        {
            // Null progress data is ignored; otherwise name, point and high-roller flag are copied
            // into the public type.
            if (powerBarData != null)
            {
                OnPowerBarProgressAction?.Invoke(new LSService.PowerBarData
                {
                    Key = powerBarData.Name,
                    Value = powerBarData.Point,
                    IsHighRoller = powerBarData.IsHighRoller
                });
            }
        }

        private void ClientListener_OnServerError(int errorCode)
        {
            // Only server error codes 1 and 32 end the session here; other codes are ignored.
            if (errorCode == 1 || errorCode == 32)
            {
                lsClient.disconnect();
                OnSignOffAction?.Invoke(String.Empty);//Session expired , must sign in again
            }
        }

        /// <summary>
        /// isLSConnected changes only for streaming and polling CONNECTED states and for the
        /// DISCONNECTED states. All other status strings leave the previous value in place.
        /// </summary>
        private void ClientListener_OnServerStatusChange(string status)
        {
            if (status == "CONNECTED:HTTP-STREAMING" || status == "CONNECTED:WS-STREAMING" || status == "CONNECTED:HTTP-POLLING" || status == "CONNECTED:WS-POLLING")
            {
                isLSConnected = true;
            }
            else if (status.StartsWith("DISCONNECTED"))
            {
                // While this is false the timer calls connect() again, and heartbeats and power
                // bar requests are not sent.
                isLSConnected = false;
            }
        }

        private void OnSessionEventAction(Model.SessionEventData obj)
        {
            // SignIn and any unlisted type keep this text unless a Reason is given.
            var message = "Default message";
            switch (obj.Type)
            {
                case ("SignOff"):
                    message = "Your account have been signed off";
                    break;
                case ("Timeout"):
                    message = "Session Time Out";
                    break;
                case ("ReSignedIn"):
                    message = "Your account has been signed in from different machine";
                    break;
                case ("SignOffReason"):
                    message = "Your account have been signed off";
                    break;
                case ("Suspended"):
                    message = "Your account have been suspended";
                    break;
                case ("Disabled"):
                    message = "Your account have been disabled";
                    break;
                case ("SignIn"):
                    break;
            }
            // A non-empty Reason replaces the text chosen by the switch.
            if (!String.IsNullOrEmpty(obj.Reason))
            {
                message = obj.Reason;
            }

            // Raised for every type, including SignIn.
            OnSignOffAction?.Invoke(message);
        }

        /// <summary>
        /// Routes by Type; Data is turned back into a string with ToString and deserialized into
        /// the type for that case. Null messages and unknown types are ignored.
        /// </summary>
        private void DirectSubscriptionListener_OnMessageAction(DirectSubscriptionMessage data)
        {
            if (data != null)
            {
                switch (data.Type)
                {
                    case "PointAction":
                    {
                        var pointData = JsonConvert.DeserializeObject<PointData>(data.Data.ToString());
                        // Point updates from this path always pass 0 as the second argument.
                        OnPointAction?.Invoke(pointData,0);
                    }
                        break;
                    case "SessionEventAction":
                    {
                        var sessionData = JsonConvert.DeserializeObject<Model.SessionEventData>(data.Data.ToString());
                        OnSessionEventAction(sessionData);
                    }
                        break;
                    case "PrizeAction":
                    {
                        var prizeData = (PrizeData)JsonConvert.DeserializeObject<PrizeData>(data.Data.ToString());
                        var miniGameData = new MiniGameProcessData()
                        {
                            OCode = prizeData.OCode,
                            Type = prizeData.Type,
                            Data = prizeData
                        };
                        // Prizes reuse the mini game event, taking OCode and Type from the prize
                        // itself.
                        OnMiniGameAction?.Invoke(miniGameData);
                    }
                        break;
                    case "MiniGame":
                    {
                        var minigameData = (MiniGameData)JsonConvert.DeserializeObject<MiniGameData>(data.Data.ToString());
                        var miniGameData = new MiniGameProcessData()
                        {
                            OCode = minigameData.OCode,
                            Type = StaticData.MiniGameType,
                            Data = minigameData
                        };
                        OnMiniGameAction?.Invoke(miniGameData);
                    }
                        break;
                    case "FreeRounds":
                    {
                        // Free rounds pass the whole message, not its Data part, as Data, with an
                        // empty OCode.
                        var freeRoundData = new MiniGameProcessData()
                        {
                            OCode = string.Empty,
                            Type = StaticData.FreeRoundType,
                            Data = data,
                        };
                        OnFreeRoundAction?.Invoke(freeRoundData);
                        Logger.Info(string.Format("FreeRound Data | {0}", JsonConvert.SerializeObject(data.Data)));
                    }
                        break;
                }
            }
        }

        private void BroadcastSubscriptionListener_OnMessageAction(LSAnnouncementData data)
        {
            // Announcements with blank text are not raised; the other fields are copied as they
            // are.
            if (!String.IsNullOrWhiteSpace(data.Message))
            {
                OnAnnouncementAction?.Invoke(new LSService.AnnouncementData()
                {
                    ID = data.ID,
                    Message = data.Message,
                    Preset = data.Preset,
                    PresetData = data.PresetData,
                    Type = data.Type
                });
            }
        }
        
        private void JackpotSubscriptionListener_OnJackpotAction(List<LSJackpotData> jackpotAdapterDatas)
        {
            // Each part is computed only if someone subscribes to that event.
            if (OnJackpotAction != null)
            {
                // Only the first entry named LobbyServiceCode is used.
                var findLobbyServiceCOde = jackpotAdapterDatas.FirstOrDefault(d => d.Name == LSStatic.LobbyServiceCode);
                if (findLobbyServiceCOde != null)
                {
                    OnJackpotAction((float)findLobbyServiceCOde.Timeout, findLobbyServiceCOde.Point);
                }
            }

            if (OnInGameJackpotAction != null)
            {
                // The three arrays use the same filter over the same list, so index i in each
                // refers to the same jackpot.
                string[] serviceCode = jackpotAdapterDatas.Where(d => d.Name != LSStatic.LobbyServiceCode).Select(d => d.Name).ToArray();
                Int64[] point = jackpotAdapterDatas.Where(d => d.Name != LSStatic.LobbyServiceCode).Select(d => d.Point).ToArray();
                int[] timeout = jackpotAdapterDatas.Where(d => d.Name != LSStatic.LobbyServiceCode).Select(d => d.Timeout).ToArray();
                // Arguments go in as names, timeouts, points to match the event's declared
                // parameter order.
                OnInGameJackpotAction(serviceCode, timeout, point);
            }
        }

        private void SendHeartBeat(string token)
        {
            // Message shape is "RQ$$", the token, "$$", then the request code; last-active-session
            // and power bar requests use the same shape.
            var messageData = string.Format("RQ$${0}$${1}", token, LSStatic.HeartBeatCode);
            // Heartbeats are sent only while connected. SetLastActiveSession checks only that the
            // client exists.
            if (lsClient != null && isLSConnected)
            {
                Console.WriteLine((DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss") + " Send Heartbeat");
                lsClient.sendMessage(messageData);
            }
        }

        private void SetLastActiveSession(string sessionOCode)
        {
            var messageData = string.Format("RQ$${0}$${1}", sessionOCode, LSStatic.LastActiveSessionCode);
            if (lsClient != null)
            {
                Console.WriteLine((DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss") + " Send LastActiveSession");
                lsClient.sendMessage(messageData);
            }
        }

        public void SendRequestPowerBarNextLevel(string token, bool isHighRoller)
        {
            // High rollers get the suffix "==2", others "==1", after the next-level code.
            var messageData = isHighRoller  == false ? String.Format("RQ$${0}$${1}==1", token, LSStatic.NextPowerBarLevelCode) : String.Format("RQ$${0}$${1}==2", token, LSStatic.NextPowerBarLevelCode) ;
            // When not connected the request is dropped with no error and no retry; a reply
            // carrying NextPowerBarLevelCode is handled in RequestSubscriptionListener_OnData.
            if (lsClient != null && isLSConnected)
            {
                Console.WriteLine("Request Next Level");
                lsClient.sendMessage(messageData);
            }
        }

        /// <summary>
        /// Encrypt gets the text "token:AdapterSet", the session hash, and the session hash
        /// concatenated with the signature; its byte result is Base64-encoded to form the LS
        /// password.
        /// </summary>
        private string GetLSPassword(string token ,string sessionHash, string signature)
        {
            string textStr = string.Format("{0}:{1}",token, LSStatic.AdapterSet);
            string encryStr = sessionHash+ signature;
            return Convert.ToBase64String(extractor.EncryptionUtilities.Encrypt(textStr, sessionHash,encryStr));
        }

        private Subscription GetAdapterSubscription(string token, string adapter, string mode, string requestSnapshot, SubscriptionListener subscriptionListener)
        {
            // The single item is adapter + "_Subscription_" + token, e.g. adapter X and token abc
            // give X_Subscription_abc, so each user has their own bootstrap item.
            var subscription = new Subscription(mode, new[] { adapter + "_Subscription_" + token }, new[] { "ItemArray", "FieldArray" });
            subscription.DataAdapter = adapter;
            subscription.RequestedSnapshot = requestSnapshot;

            // The item listener is not attached here; it is carried along and attached to the
            // replacement subscription once item and field names arrive.
            var adapterSubscriptionListener = new AdapterSubscriptionListener(adapter, mode, requestSnapshot, subscriptionListener, subscription);
            adapterSubscriptionListener.OnItemUpdate += AdapterSubscriptionListener_OnItemUpdate;
            subscription.addListener(adapterSubscriptionListener);

            return subscription;
        }

        /// <summary>
        /// Receives adapter, mode, snapshot, the item listener and the bootstrap subscription
        /// together with arrays of item and field names, and swaps the bootstrap subscription for
        /// one over those names.
        /// </summary>
        private void AdapterSubscriptionListener_OnItemUpdate(string adapter,
                                                              string mode, 
                                                              string requestSnapshot, 
                                                              string[] items, 
                                                              string[] fields, 
                                                              SubscriptionListener subscriptionListener,
                                                              Subscription adapterSubscription)
        {
            Logger.Info(adapter + ": " + JsonConvert.SerializeObject(fields) + " : " + JsonConvert.SerializeObject(items));
            var subscription = new Subscription(mode, items, fields);
            subscription.DataAdapter = adapter;
            subscription.RequestedSnapshot = requestSnapshot;
            subscription.addListener(subscriptionListener);
            // The replacement is subscribed before the bootstrap one is removed, and it is the
            // replacement that delivers updates to the adapter's item handler.
            lsClient.subscribe(subscription);
            lsClient.unsubscribe(adapterSubscription);
        }
    }
}
