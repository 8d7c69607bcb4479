/*
 * Switches the login screen's panels between connecting, login and new-account states and sets the
 * form text on phpLogin.s. Awake stores this instance in the static s so other code can reach it,
 * and a later Awake replaces it. SetMode always clears the password field first, even for None,
 * which matches no case and changes nothing else.
 */
using UnityEngine;
using UnityEngine.UI;
using Zalritor;

namespace Zalritor
{
    public class LoginPanel : MonoBehaviour
    {
        public static LoginPanel s;
        public GameObject panelInfoBox;
        public GameObject panelLogin;
        public GameObject panelNewAccount;

        public Button btnRegister;
        public Button btnLogin;
        public Button btnPlayAsGuest;

        public InputField inputNickname;

        public Button btnCancelNewAccount;
        public Button btnCreateNewAccount;

        public GameObject panelInputLogin;
        public GameObject panelInputPass;

        public InputField inputLogin;
        public InputField inputPass;

        public Text txtInfo;

        public GameObject lockFormsObj;

        int minPasswordLength = 5;

        void Awake()
        {
            s = this;
        }

        public void SetMode(LoginPanelMode newMode)
        {
            inputPass.text = string.Empty;

            switch (newMode)
            {
                // Connecting hides all four input and form panels.
                case LoginPanelMode.Connecting:
                    panelInputLogin.SetActive(false);
                    panelInputPass.SetActive(false);
                    panelLogin.SetActive(false);
                    panelNewAccount.SetActive(false);
                    break;
                case LoginPanelMode.Login:
                    panelLogin.SetActive(true);
                    panelInputLogin.SetActive(true);
                    panelInputPass.SetActive(true);
                    panelNewAccount.SetActive(false);
                    phpLogin.s.formText = "Please Login or Create an Account";
                    break;
                // NewAccount leaves panelInputLogin and panelInputPass as they were, so they stay
                // visible after Login mode. guiMode is set only in this case.
                case LoginPanelMode.NewAccount:
                    panelLogin.SetActive(false);
                    panelNewAccount.SetActive(true);
                    phpLogin.s.guiMode = "newAccount";
                    phpLogin.s.formText = "Enter a new Login and Password.";
                    break;
            }
        }

        public enum LoginPanelMode
        {
            None,
            Connecting,
            Login,
            NewAccount
        }
    }
}
