/*
 * Rotates promotion images on a timer by cross-fading between two image slots of the main window.
 * InitPromotion flattens the given images into one list, records which key each image came from
 * and sets the show order. The caller feeds elapsed time to CheckTimer, which adds it up through
 * the Time setter; once the interval is reached, a fade starts. Each fade loads the next image
 * into the second slot and plays sbPromoFade; on completion, the same image is copied into the
 * first slot.
 */
using GalaSoft.MvvmLight;
using NLog;
using Belrevel.Lobby.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Belrevel.Lobby.Manager
{
    class PromotionManager : IDisposable
    {
        private System.Windows.Window mWindow;
        private Dictionary<string, string> mappedPromotionImage = new Dictionary<string, string>();

        private List<string> promotionImages = new List<string>();
        private List<int> imagesOrder = new List<int>();
        private Storyboard fadeAnim;

        private bool isInitialized = false;
        private string currentImage;
        private int currentIndex = 0;
        private int time = 0;
        private int interval;
        private bool isPause = false;

        public int Time
        {
            set
            {
                // Adds rather than assigns. Example: with interval 5000 and steps of 1000, the
                // fifth CheckTimer call starts a fade. Any overshoot is discarded when time resets
                // to 0.
                time += value;
                if(time >= interval)
                {
                    time = 0;
                    this.HandleFadeAnimation();
                }
            }
        }

        public string CurrentMutexName
        {
            get
            {
                lock (this)
                {
                    // Maps the image now in the rotation back to the key it was listed under. It
                    // needs a successful InitPromotion first; with an empty order list, the index
                    // lookup throws.
                    return mappedPromotionImage[promotionImages[imagesOrder[currentIndex]]];
                }
            }
        }

        public PromotionManager(System.Windows.Window mWindow)
        {
            this.mWindow = mWindow;
            fadeAnim = mWindow.FindResource($"sbPromoFade") as Storyboard;
        }

        /// <summary>
        /// Example: images {A: [a1, a2], B: [b1]} with no order give promotionImages [a1, a2, b1]
        /// and order [0, 1, 2], with a1 and a2 mapped to A and b1 to B. A given order must hold
        /// valid indexes into this flattened list.
        /// </summary>
        public void InitPromotion(Dictionary<string, List<string>> images,  List<int> animationOrder, int interval, string fadeTime)
        {
            if (images == null || images.Count <= 0)
            {
                Logger.Debug("No promotion found");
                return;
            }
            // A new list, as the previous one may be the caller's order list.
            imagesOrder = new List<int>();
            List<string> promotionImages = new List<string>();
            foreach (var key in images)                 //game mutex name
            {
                promotionImages.AddRange(key.Value);
                for (int i = 0; i < key.Value.Count; i++)
                {
                    mappedPromotionImage[key.Value[i]] = key.Key;
                }
            }
            //use the given order if any, else the natural order
            if (animationOrder != null && animationOrder.Count > 0)
            {
                // The caller's list is kept by reference, so the caller's later changes to it
                // change the rotation.
                imagesOrder = animationOrder;
            }
            else
            {
                for (int imageOrder = 0; imageOrder < promotionImages.Count; imageOrder++)   //set order in gameImage
                {
                    imagesOrder.Add(imageOrder);
                }
            }
            this.promotionImages = promotionImages;
            this.interval = interval;
            // A shorter list than before starts again from its first image.
            if (currentIndex >= imagesOrder.Count)
            {
                currentIndex = 0;
            }

            // Only the first successful call fills both slots with the same image. Later calls
            // keep what is shown and change only the list, order, interval and fade time.
            if (!isInitialized)
            {
                currentImage = $"{Setting.AppPromoAbsolutePath}\\{this.promotionImages[imagesOrder[currentIndex]]}";
                (mWindow as IMainView).ChangeFirstPromoteImage(currentImage);
                (mWindow as IMainView).ChangeSecondPromoteImage(currentImage);
                isInitialized = true;
            }
            this.interval = interval;
            (mWindow as IMainView).ChangePromoImageFadeTime(fadeTime);
        }

        public void CheckTimer(int timeStep)
        {
            // A single image never fades. While paused, the accumulated time is kept but does not
            // grow.
            if (promotionImages.Count > 1 && !isPause)
            {
                this.Time = timeStep;
            }
        }

        public void PauseTimer(bool isPause = true)
        {
            this.isPause = isPause;
        }

        private void HandleFadeAnimation()
        {
            // Wraps to the start: with three entries, index 2 goes to 0.
            currentIndex = (int)((currentIndex + 1) % imagesOrder.Count);
            currentImage = $"{Setting.AppPromoAbsolutePath}\\{this.promotionImages[imagesOrder[currentIndex]]}";
            (mWindow as IMainView).ChangeSecondPromoteImage(currentImage);

            // Subscribed for each fade and removed in the handler, so each completion copies the
            // new image only once.
            fadeAnim.Completed += FadeAnim_Completed;
            fadeAnim.Begin();
        }

        private void FadeAnim_Completed(object sender, EventArgs e)
        {
            (mWindow as IMainView).ChangeFirstPromoteImage(currentImage);
            fadeAnim.Completed -= FadeAnim_Completed;
        }
        public void Dispose()
        {

        }
    }
}
