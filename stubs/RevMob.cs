// Stand-in for the RevMob ad service (RevMobAds). Not rebuilt: a fullscreen ad is received, and a
// shown one closed, on a later frame, raised by the RevMobGameObject on its own object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RevMobAds {
    public class RevMobGameObject : MonoBehaviour {
        public static RevMobGameObject instance { get; private set; }

        public event Action<string> adDidReceive;
        public event Action<string> adDidFail;
        public event Action<string> userClickedInTheAd;
        public event Action<string> userClosedTheAd;

        public RevMob revmob;
        readonly List<Action> _pending = new List<Action>();

        void Awake() {
            instance = this;
            revmob = new RevMob();
        }

        void Update() {
            var now = _pending.ToArray();
            _pending.Clear();
            foreach (var a in now) a();
        }

        internal void Received(string id) { _pending.Add(() => { if (adDidReceive != null) adDidReceive(id); }); }
        internal void Closed(string id) { _pending.Add(() => { if (userClosedTheAd != null) userClosedTheAd(id); }); }
    }

    public class RevMob {
        /// <summary>
        /// Every fullscreen is reported received here; adDidFail and userClickedInTheAd are never
        /// raised, while RevMob raises them when no ad loads or one is tapped.
        /// </summary>
        public RevMobFullscreen CreateFullscreen(string placementId) {
            var f = new RevMobFullscreen(placementId);
            RevMobGameObject.instance.Received(placementId);
            return f;
        }
    }

    public class RevMobFullscreen {
        readonly string _placementId;
        internal RevMobFullscreen(string placementId) { _placementId = placementId; }

        public void Show() {
            Console.WriteLine("[revmob] fullscreen ad shown, placement " + _placementId);
            RevMobGameObject.instance.Closed(_placementId);
        }

        public void Hide() { Console.WriteLine("[revmob] fullscreen ad hidden"); }
        public void Release() {}
    }

    public class RevMobBanner {
        public void Show() { Console.WriteLine("[revmob] banner shown"); }
        public void Hide() { Console.WriteLine("[revmob] banner hidden"); }
        public void Release() {}
    }
}
