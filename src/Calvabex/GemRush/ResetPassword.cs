/*
 * Requests a password reset for the entered email. Input that fails the email check flags the
 * field and stops before any request is sent. On success the field is cleared, and failures go to
 * the inherited OnRequestFailed.
 */
using UnityEngine;
using TMPro;
using Calvabex.GemRushServer.Transmission;

namespace Calvabex.GemRush
{
	public class ResetPassword : AccountWidget
	{
		public TMP_InputField emailInput;

		public void Execute()
		{
			if( !LoginRequest.LegalEmail( emailInput.text ) )
			{
				loginArea.FlagErrorField( emailInput );
				errorMessage.ShowMessage( "Enter Email" );
				return;
			}

			errorMessage.Dismiss();
			
			netMgr.ResetPassword( emailInput.text, UponSuccess, OnRequestFailed );
		}

		protected virtual void UponSuccess( string email )
		{
			errorMessage.ShowMessage( "Success" );
			emailInput.text = string.Empty;
		}
	}
}
