/*
 * Scene and popup helpers called from UI events. SceneHandler loads scenes locally, either
 * replacing the current scene or overlaying it, or loads them on the host through the netcode
 * scene manager. MenuPopUp sets the text of a popup's message label.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Unity.Netcode;

namespace Generics
{
    public class SceneHandler : MonoBehaviour
    {
        public string mainMenuSceneName = "MainMenu";

        public void LoadSceneByName(string sceneName)
        {
            SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
        }
        // The host moves every connected player to the scene.
        public void SwitchScene(string sceneName)
        {
            // On a client this does nothing, because only the server may start a networked scene
            // load.
            if (NetworkManager.Singleton.IsServer)
            {
                NetworkManager.Singleton.SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
            }
        }
        public void OverlayUI(string sceneName)
        {
            SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
        }
        public void RemoveOverlayUI(string sceneName)
        {
            // The unload is not awaited, so the overlay disappears over the following frames.
            SceneManager.UnloadSceneAsync(sceneName);
        }
    }

    public class MenuPopUp : MonoBehaviour
    {
        public void EditLabelText(string text)
        {
            // Finds the label named "Message_Label" in the popup's UIDocument.
            GetComponent<UIDocument>().rootVisualElement.Q<Label>("Message_Label", null).text = text;
        }
    }
}
