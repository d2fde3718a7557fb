using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup with a title, a message and one button per ButtonAction; buttons beyond the actions are
/// hidden. A click runs the action and, when hideOnClick, destroys the popup.
/// </summary>
public class MergeGenericPopup : MonoBehaviour {

    public class ButtonAction {
        public string name;
        public bool hideOnClick;
        public Action action;
    }

    [SerializeField] private Text _Title;
    [SerializeField] private Text _Message;
    [SerializeField] private Button[] _Buttons;
    [SerializeField] private Text[] _ButtonLabels;

    private ButtonAction[] _buttonActions;

    public void ShowGenericPopup(string title, string message, ButtonAction[] buttonActions) {
        _Title.text = title;
        _Message.text = message;
        _buttonActions = buttonActions;

        for (int i = 0; i < _Buttons.Length; i++) {
            if (i < _buttonActions.Length) {
                ButtonAction buttonAction = _buttonActions[i];
                _ButtonLabels[i].text = buttonAction.name;
                _Buttons[i].onClick.AddListener(() => ButtonClicked(buttonAction));
                _Buttons[i].gameObject.SetActive(true);
            }
            else {
                _Buttons[i].gameObject.SetActive(false);
            }
        }

        gameObject.SetActive(true);
    }

    private void ButtonClicked(ButtonAction buttonAction) {
        if (buttonAction.action != null) {
            buttonAction.action();
        }

        if (buttonAction.hideOnClick) {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// The back button acts as the first button; a popup without buttons ignores it.
    /// </summary>
    public void BackButtonLogic() {
        if (_buttonActions.Length > 0) {
            ButtonClicked(_buttonActions[0]);
        }
    }
}
