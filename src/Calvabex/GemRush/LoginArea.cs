/*
 * Shows the logged-in player's display name and switches between a compact login panel and this
 * area, depending on whether the network manager holds a login result. It refreshes once when it
 * starts and again on every session-start and logout event. It also flashes an invalid form field
 * toward an error color and back, which the login form uses during validation.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Calvabex.GemRushServer.Transmission;
using Calvabex;

namespace Calvabex.GemRush
{
      public class LoginArea : HideGroup
      {
            public NetworkManager netMgr;
            public TextMeshProUGUI currentName;
            public Hideable miniLogin;
            public ErrorMessage errorMessage;
            public Color errorColor = Color.red;
            public float errorTime = 1;
            public LeanTweenType errorEase = LeanTweenType.easeInOutQuart;

            protected override void Start()
            {
                  base.Start();
                  // Uses the NetworkManager.one singleton when no manager was assigned.
                  if (netMgr == null)
                        netMgr = NetworkManager.one;

                  // Passing fast=true applies the starting state with zero duration, so nothing
                  // animates when the scene loads.
                  UpdateInfo(true);
                  netMgr.OnStartSession += _ => UpdateInfo();
                  netMgr.OnLogOut += () => UpdateInfo();
            }

            public void UpdateInfo(bool fast = false)
            {
                  // The player counts as logged out when there is no manager or it has no
                  // lastLoginResult yet.
                  if (netMgr == null || netMgr.lastLoginResult == null)
                  {
                        currentName.text = "<Not Logged In>";
                        if (fast)
                        {
                              // When miniLogin is set, only that panel is toggled and this area's
                              // own visibility is left alone; without it, this area hides itself
                              // while logged out.
                              if (miniLogin != null)
                                    miniLogin.Show(0);
                              else
                                    Hide(0);
                        }
                        else
                        {
                              if (miniLogin != null)
                                    miniLogin.Show();
                              else
                                    Hide();
                        }
                  }
                  else
                  {
                        currentName.text = netMgr.lastLoginResult.displayName;
                        if (fast)
                        {
                              if (miniLogin != null)
                                    miniLogin.Hide(0);
                              else
                                    Show(0);
                        }
                        else
                        {
                              if (miniLogin != null)
                                    miniLogin.Hide();
                              else
                                    Show();
                        }
                  }
            }

            public void FlagErrorField(Graphic text)
            {
                  // A flash already running is not restarted, since reading text.color mid-flash
                  // would store a tinted color as the one to return to.
                  if (LeanTween.isTweening(text.gameObject)) return;
                  var originalColor = text.color;
                  // Each half of the flash takes half of errorTime: with errorTime 1, the color
                  // goes to errorColor in 0.5 s, and the second tween returns it to the original
                  // color in another 0.5 s.
                  LeanTween.value(text.gameObject, color => text.color = color, originalColor, errorColor, 0.5f * errorTime)
                        .setEase(errorEase)
                        .setOnComplete(() => LeanTween.value(text.gameObject, color => text.color = color, errorColor, originalColor, 0.5f * errorTime).setEase(errorEase));
            }

            public void FlagErrorField(TMP_InputField input)
            {
                  // An empty field shows its placeholder, so the placeholder graphic is flashed
                  // instead of the empty text component.
                  if (input.text == string.Empty)
                        FlagErrorField(input.placeholder);
                  else
                        FlagErrorField(input.textComponent);
            }


      }
}
