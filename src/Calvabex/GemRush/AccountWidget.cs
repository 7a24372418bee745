using UnityEngine;
using Calvabex.GemRushServer.Transmission;

namespace Calvabex.GemRush
{
      /// <summary>
      /// Base of the account forms (LoginControl, ResetPassword): the login area, its network
      /// manager, the error pop-up, and the shared handler for a failed request.
      /// </summary>
      public abstract class AccountWidget : MonoBehaviour
      {
            public LoginArea loginArea;
            public NetworkManager netMgr { get { return loginArea.netMgr; } }
            public ErrorMessage errorMessage;

            protected void OnRequestFailed(Response response)
            {
                  // A null response means no reply was received, so a generic message replaces the
                  // server's text.
                  if (response == null)
                  {
                        errorMessage.ShowMessage("Problem communicating with server");
                  }
                  else
                  {
                        errorMessage.ShowMessage(response.message);
                  }
            }
      }
}
