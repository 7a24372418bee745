/*
 * Drives the password login form and a Steam login button through the inherited network manager.
 * On start it fills in the saved username and, when a password was saved, shows a mask so the
 * stored password is never placed in the field. Submitting checks both fields, hashes a newly
 * typed password, and sends the request; on success the login area is refreshed and shown.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Calvabex.GemRushServer.Transmission;

namespace Calvabex.GemRush
{
      public class LoginControl : AccountWidget
      {
            public TMP_InputField usernameInput, passwordInput;
            public Toggle rememberMe;

            /// <summary>
            /// Stands in for the saved password in the field; usingSavedPass records whether it
            /// still means the stored value.
            /// </summary>
            public const string savedPassPlaceholder = "********";
            string lastLoadedName;
            bool usingSavedPass;


            void Start()
            {
                  lastLoadedName = netMgr.SavedLoginName;
                  usernameInput.text = lastLoadedName;
                  if (netMgr.SavedLoginPass.Length > 0)
                  {
                        passwordInput.text = savedPassPlaceholder;
                        usingSavedPass = true;
                        rememberMe.isOn = true;
                  }
                  else
                  {
                        usingSavedPass = false;
                        rememberMe.isOn = false;
                  }
                  // Logging out empties both fields and leaves saved-password mode.
                  netMgr.OnLogOut += Clear;
            }
            void OnEnable()
            {
                  // Reloads the name only when the field still holds the name loaded earlier and
                  // the saved name has changed since. For example, if "A" was loaded, "B" was
                  // saved later and the field still reads "A", it becomes "B", but a typed "C" is
                  // kept.
                  if (lastLoadedName == usernameInput.text && lastLoadedName != netMgr.SavedLoginName)
                  {
                        lastLoadedName = netMgr.SavedLoginName;
                        usernameInput.text = lastLoadedName;
                  }
            }

            public void PasswordFieldAltered(string newFieldText)
            {
                  // Any edit away from the mask makes the field count as a new password, even if
                  // the mask is later typed back.
                  if (newFieldText != savedPassPlaceholder)
                        usingSavedPass = false;
            }

            public void Clear()
            {
                  usernameInput.text = string.Empty;
                  passwordInput.text = string.Empty;
                  usingSavedPass = false;
            }

            public void LoginWithPassword()
            {
                  if (netMgr == null)
                  {
                        Debug.LogError("Missing Networkmanager", gameObject);
                        errorMessage.ShowMessage("Missing NetworkManager");
                        return;
                  }

                  var username = usernameInput.text;
                  if (username.Length < 1)
                  {
                        //Animate Error
                        loginArea.FlagErrorField(usernameInput);
                        errorMessage.ShowMessage("Enter Username");
                        return;
                  }
                  var password = passwordInput.text;
                  // The saved password is sent as stored, without Auth.ClientHash.
                  if (usingSavedPass && password == savedPassPlaceholder)
                        password = netMgr.SavedLoginPass;
                  else
                  {
                        if (password.Length < 1)
                        {
                              //Animate Error
                              loginArea.FlagErrorField(passwordInput);
                              errorMessage.ShowMessage("Enter Password");
                              return;
                        }
                        // Passwords the user types are hashed before they go into the request.
                        password = Auth.ClientHash(password);
                  }

                  errorMessage.Dismiss();

                  var loginRequest = LoginRequest.Pass(username, password);
                  netMgr.Login(loginRequest, rememberMe.isOn,
                        OnLoginSucceeded, OnRequestFailed);


                  // The saved login is erased right after the request starts, without waiting for
                  // it to succeed or fail.
                  if (!rememberMe.isOn)
                        netMgr.EraseSavedLogin();
            }

            public void LoginWithSteam()
            {
                  netMgr.LoginWithSteam(OnLoginSucceeded, OnRequestFailed);
            }

            void OnLoginSucceeded(LoginResult result)
            {
                  loginArea.UpdateInfo();
                  loginArea.Show();
            }
      }
}
