/*
 * Collects a name and nickname, refusing to continue while either is blank after trimming; on
 * success it stores the untrimmed values in PlayerPrefs, assigns the login and returns to the main
 * panel.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Zalritor
{
	public class NameInputPanel : MenuPanelBase
	{
		public MainMenuControler mainRef;
		public InputField nameField;
		public InputField nickField;
		public Button okButton;
		public UnityEngine.UI.Text errorText;

		public void Update(){
			if ( Input.GetKey( KeyCode.Escape) ) {
				Application.Quit();				
			}
		}

		public void Start()
		{
			okButton.onClick.AddListener(doOkClick);
		}

		/// <summary>
		/// The error text is hidden again each time the panel is shown.
		/// </summary>
		public void OnEnable()
		{
			errorText.enabled = false;
		}
		

		void doOkClick()
		{
			if(nameField.text.Trim()==string.Empty || nickField.text.Trim()==string.Empty){
				errorText.enabled=true;
			}else{
				print("DEPRECATED: InteropEventDispatcher > dispatchNameInputDoneEvent()");
				PlayerPrefs.SetString("name", nameField.text);
				PlayerPrefs.SetString("nickname", nickField.text);
				phpLogin.assignLogin(nameField.text, nickField.text);
				mainRef.setCPanel(mainRef.mainPanel);
			}
		}
		
	}
}
