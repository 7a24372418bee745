/*
 * Sends achievement progress to the game server through NetworkManager and loads it back. Once the
 * loader is linked to an AchievementManager, each progress event queues a pair of code and
 * progress. Update sends everything queued as one batch per frame. Pairs from a send that failed
 * while logged in wait in unsentUpdates and rejoin the queue on the next progress event. SaveAll
 * uploads a full serialized set, and ResetProfile asks the server for a reset; for the manager's
 * current profile, both first drop every pending pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calvabex.GemRushServer.Transmission;

namespace Calvabex.GemRush {
    public class GemRushAchLoader : UnityAchLoader {
        /// <summary>
        /// The same serializer turns server text into a dictionary from code to progress on load,
        /// and writes both full sets and queued pairs on save.
        /// </summary>
        public AchSerializer serializer = new AchSerializer(':', '\n');
        /// <summary>
        /// When false, derivative achievements are kept out of the incremental queue, and SaveAll
        /// passes the same flag on to the serializer.
        /// </summary>
        public bool saveDerivatives;
        public bool verbose;
        protected List<KeyValuePair<string, int>> queuedUpdates = new List<KeyValuePair<string, int>>();
        /// <summary>
        /// Changes whose send failed during a session; they go out again with the next change.
        /// </summary>
        protected List<KeyValuePair<string, int>> unsentUpdates = new List<KeyValuePair<string, int>>();

        /// <summary>
        /// Virtual so that a subclass can supply a network manager other than the shared one.
        /// </summary>
        protected virtual NetworkManager netMgr {
            get {
                return NetworkManager.one;
            }
        }

        public override void LinkToAchievementManager(AchievementManager achMgr) {
            base.LinkToAchievementManager(achMgr);
            achMgr.OnAchievementProgressed += UponAchievementUpdated;
        }

        public override void LoadData(IAchProfile profile, Action<IAchLoader, IAchProfile, IDictionary<string, int>> callback, Action<IAchLoader, IAchProfile, string> failureCallback = null) {
            // Without an account ID nothing is requested, and any failure callback gets an empty
            // message straight away.
            if (!profile.AccountID.HasValue) {
                if (failureCallback != null) {
                    failureCallback(this, profile, string.Empty);
                }
                return;
            }
            netMgr.GetAchievements(profile.AccountID.Value,
                delegate (AchievementData data) {
                    UponDataReceived(data, profile, callback, failureCallback);
                },
                delegate (Response<AchievementData> response) {
                    UponDataNotReceived(response, profile, failureCallback);
                });
        }

        protected virtual void UponDataReceived(AchievementData achData, IAchProfile profile, Action<IAchLoader, IAchProfile, IDictionary<string, int>> callback, Action<IAchLoader, IAchProfile, string> failureCallback = null) {
            // The success callback runs inside the try, so an exception thrown by the caller's own
            // callback is also logged and passed to failureCallback with its message.
            try {
                IDictionary<string, int> achievements = serializer.DeserializeAll(achData.data);
                if (verbose) {
                    UnityEngine.Debug.Log(string.Format("Loaded {0} achievements for {1} from game server: {2}", achievements.Count, profile.Name, serializer.SerializePairs(achievements)), gameObject);
                }
                if (callback != null) {
                    callback(this, profile, achievements);
                }
            } catch (Exception e) {
                UnityEngine.Debug.LogError(e.ToString(), gameObject);
                if (failureCallback != null) {
                    failureCallback(this, profile, e.Message);
                }
            }
        }

        protected virtual void UponDataNotReceived(Response<AchievementData> response, IAchProfile profile, Action<IAchLoader, IAchProfile, string> failureCallback = null) {
            if (failureCallback != null) {
                string message = "Network Error";
                // A null response keeps the "Network Error" message.
                if (response != null) {
                    message = response.message;
                }
                failureCallback(this, profile, message);
            }
        }

        public override void SaveAll(IAchProfile profile, IEnumerable<IAchievement> achievements) {
            if (!profile.AccountID.HasValue) {
                return;
            }
            // A full upload covers every pending pair, so both queues are dropped, but only when
            // the profile being saved is the one the manager tracks. A failed full upload is only
            // logged.
            if (profile.AccountID == achMgr.Profile.AccountID) {
                queuedUpdates.Clear();
                unsentUpdates.Clear();
            }
            string serializedAchievementData = serializer.SerializeAll(achievements, saveDerivatives);
            netMgr.SendAchievements(serializedAchievementData, (_) => {
                if (verbose) {
                    UnityEngine.Debug.Log("Sent achievements to game server: " + serializedAchievementData, gameObject);
                }
            }, (r) => {
                UnityEngine.Debug.Log("Error sending achievements to server: " + (r != null ? r.message : "Network Error"), gameObject);
            });
        }

        public override void ResetProfile(IAchProfile profile) {
            if (!profile.AccountID.HasValue) {
                return;
            }
            if (profile.AccountID == achMgr.Profile.AccountID) {
                queuedUpdates.Clear();
                unsentUpdates.Clear();
            }
            // Both callbacks are null, so the result of the reset is never reported.
            netMgr.ResetAchievements(null, null);
        }

        protected virtual void UponAchievementUpdated(IAchievement ach) {
            if (saveDerivatives || !(ach is IDerivativeAchievement)) {
                // Earlier failed pairs go ahead of the new one, so the server receives the updates
                // in the order they happened.
                queuedUpdates.AddRange(unsentUpdates);
                unsentUpdates.Clear();
                queuedUpdates.Add(new KeyValuePair<string, int>(ach.Code, ach.Progress));
            }
        }

        protected virtual void Update() {
            if (queuedUpdates.Count > 0) {
                string serializedAchievementData = serializer.SerializePairs(queuedUpdates);
                // This is a copy because the queue is cleared below while the failure handler may
                // run later, and that handler needs the pairs this send carried.
                var sentUpdates = queuedUpdates.ToList();
                netMgr.SendAchievements(serializedAchievementData, (_) => {
                    if (verbose) {
                        UnityEngine.Debug.Log("Sent achievements to game server: " + serializedAchievementData, gameObject);
                    }
                }, (r) => {
                    UnityEngine.Debug.Log("Error sending achievements to server: " + (r != null ? r.message : "Network Error"), gameObject);
                    // A failure that happens after logout drops its pairs instead of keeping them
                    // for another try.
                    if (netMgr.LoggedIn) unsentUpdates.AddRange(sentUpdates);
                });
                // The queue is cleared straight after sending, without waiting for the reply; a send
                // that fails during a session keeps its updates for the next change.
                queuedUpdates.Clear();
            }
        }
    }
}
