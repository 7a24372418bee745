/*
 * Queues completed achievements and shows them one at a time through an AchView. Completion events
 * from the manager go through AllowToast before joining the queue; it applies the tier and
 * visibility flags and then every registered filter. Update runs a timer: it shows the next queued
 * toast once toastSeparation has passed, hides it after its duration, and frees the slot when the
 * hide time has elapsed. Loading a profile discards pending toasts.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calvabex {
    public class AchToast : HideGroup {
        public delegate bool ToastFilter(IAchievement ach, AchievementManager achMgr);

        public AchMgrMono achMgrRef;
        public AchView achView;
        public bool showHidden = false;

        protected virtual AchievementManager achMgr => achMgrRef.achMgr;
        protected Queue<IAchievement> upcomingToasts = new Queue<IAchievement>();
        protected HashSet<ToastFilter> filters = new HashSet<ToastFilter>();
        protected IAchievement currentToast = null;
        protected float timeSinceChange;
        protected bool cluster;
        public float toastMinDuration = 3f;
        public float toastPreferredDuration = 5f;
        public float toastSeparation = 0.1f;
        public bool showTiers = true;

        public virtual bool AddFilter(ToastFilter filter) => filters.Add(filter);

        public virtual bool RemoveFilter(ToastFilter filter) => filters.Remove(filter);

        protected virtual bool AllowToast(IAchievement ach) {
            // Tiers are judged only by showTiers and not by their Visible flag, which is always
            // false for AchTier.
            if (ach is AchTier) {
                if (!showTiers) {
                    return false;
                }
            } else {
                if (!showHidden && !ach.Visible) {
                    return false;
                }
            }
            // Every filter must approve; a single refusal blocks the toast.
            foreach (var f in filters) {
                if (!f(ach, achMgr)) {
                    return false;
                }
            }
            return true;
        }

        public virtual void ShowToast(IAchievement ach) {
            if (AllowToast(ach)) {
                upcomingToasts.Enqueue(ach);
            } else {
                Debug.Log("Blocked toast: " + ach.Description.name);
            }
        }

        protected override void Start() {
            // Starts hidden at once, before listening for completions.
            Hide(0);
            achMgr.OnAchievementCompleted += ShowToast;
            achMgr.OnProfileLoaded += ClearQueue;
        }

        protected virtual void OnDestroy() {
            // Unsubscribing stops the manager from calling into a destroyed toast.
            if (achMgrRef != null && achMgr != null) {
                achMgr.OnAchievementCompleted -= ShowToast;
                achMgr.OnProfileLoaded -= ClearQueue;
            }
        }

        protected virtual void ClearQueue() {
            upcomingToasts.Clear();
        }

        protected virtual void Update() {
            timeSinceChange += Time.deltaTime;
            if (currentToast != null) {
                // Another toast waiting marks a cluster, which shortens display to
                // toastMinDuration until the queue drains.
                if (upcomingToasts.Count > 0 && !cluster) {
                    cluster = true;
                }
                if (!Hidden) {
                    float duration = cluster ? toastMinDuration : toastPreferredDuration;
                    // Hiding starts defaultTime early: with a 5 second duration and a defaultTime
                    // of 1, Hide is called 4 seconds after the toast is shown.
                    float timeToHide = duration - defaultTime;
                    if (timeSinceChange >= timeToHide) {
                        Hide();
                        timeSinceChange = 0;
                    }
                } else if (timeSinceChange >= defaultTime) {
                    currentToast = null;
                    // Leftover time carries over and counts toward toastSeparation before the next
                    // toast.
                    timeSinceChange -= defaultTime;
                }
            }
            if (currentToast == null) {
                if (upcomingToasts.Count > 0) {
                    if (timeSinceChange >= toastSeparation) {
                        currentToast = upcomingToasts.Dequeue();
                        timeSinceChange = 0;
                        achView.ShowAchievement(currentToast);
                        AnimateShow();
                    }
                } else if (cluster) {
                    cluster = false;
                }
            }
        }
    }
}
