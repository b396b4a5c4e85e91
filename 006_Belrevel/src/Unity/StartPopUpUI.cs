/*
 * Hooks the popup's Start and Return buttons, found by name in its UIDocument, to the StartGame
 * and ReturnToLobby events assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

public class StartPopUpUI : MonoBehaviour
{
    public UnityEvent ReturnToLobby;
    public UnityEvent StartGame;

    private void Awake()
    {
        VisualElement rootVisualElement = GetComponent<UIDocument>().rootVisualElement;
        rootVisualElement.Q<Button>("Start_Btn", null).clickable.clicked += () => StartGame.Invoke();
        rootVisualElement.Q<Button>("Return_Btn", null).clickable.clicked += () => ReturnToLobby.Invoke();
    }
}
