/*
 * Checks ad scheduling, the ad manager's XML setup, coupon redemption, remote configuration sync
 * and fetch timeouts against the game's classes. Engine.Frame moves game time, so each timing rule
 * is checked with exact numbers. Ad locations are built by hand or from XML. Coupon and sync tests
 * talk to real loopback HTTP servers, either the one-answer server ServeText opens or the one
 * GameTest starts. They wait with WaitFor, because answers come in on other threads in real time.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Fenvaria;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules of ad locations and the ad manager, coupon answers and errors, remote sync
/// retries, and the fetch timeout.
/// </summary>
public class AdsCouponsSyncTests : GameTest {
    /// <summary>
    /// An ad unit that does nothing but carry an id, so a test can tell which provider's unit
    /// GetAdUnit chose.
    /// </summary>
    class Unit : AdUnit {
        public readonly string id;
        public Unit(string id) { this.id = id; }
        public override void Show() {}
        public override bool CanHide() { return true; }
        public override void Hide() {}
    }

    /// <summary>
    /// Adds a provider to the location and returns it. A null unit leaves the provider without an
    /// ad unit, which the test later expects GetAdUnit to pass over.
    /// </summary>
    static AdProvider Provider(AdLocation location, string unit, float priority = 1, float weight = 1) {
        var p = new AdProvider { location = location, priority = priority, weight = weight };
        if (unit != null) p.adUnit = new Unit(unit);
        location.providers.Add(p);
        return p;
    }

    [Fact]
    public void AdLocationRulesDecideWhenAndWhichAdIsShown() {
        // With period 2, one hit is not enough and the second allows an ad.
        var l = new AdLocation { period = 2 };
        l.hits = 1;
        Assert.False(l.CanShowAd());
        l.hits = 2;
        Assert.True(l.CanShowAd());
        // Period 0 turns the hit rule off so that the impression cap is checked alone;
        // maxImpressions -1 then lifts the cap again.
        l.period = 0;
        l.maxImpressions = 1;
        l.impressions = 1;
        Assert.False(l.CanShowAd());
        l.maxImpressions = -1;
        l.interval = 10;
        // The interval counts from lastImpressionTime in game time: right away it blocks, and
        // after an 11-second frame, more than the 10 seconds, it allows.
        l.lastImpressionTime = Time.time;
        Assert.False(l.CanShowAd());
        Engine.Frame(11);
        Assert.True(l.CanShowAd());
        l.probability = 0;
        Assert.False(l.CanShowAd());
        l.probability = 1;
        l.enabled = false;
        Assert.False(l.CanShowAd());

        // With no providers there is no unit. The providers then get priority 0 and weight 0
        // (fallback), priority 2 with no unit (best), and priority 1 with weight 3 (middle). In
        // the default mode the test expects the highest-priority provider that has a unit, so
        // middle wins until best gets one.
        Assert.Null(l.GetAdUnit());
        Provider(l, "fallback", 0, 0);
        var best = Provider(l, null, 2);
        Provider(l, "middle", 1, 3);
        Assert.Equal("middle", ((Unit)l.GetAdUnit()).id);
        best.adUnit = new Unit("best");
        Assert.Equal("best", ((Unit)l.GetAdUnit()).id);

        // In Random mode the test expects a weighted draw that never picks the weight-0 fallback.
        // With weights 1 for best and 3 for middle, best should come about 100 times in 400, a
        // quarter. 60 to 140 leaves room for chance, and GameTest seeds the random numbers with 7.
        l.mode = AdLocation.Mode.Random;
        int bests = 0;
        for (int i = 0; i < 400; i++) {
            var id = ((Unit)l.GetAdUnit()).id;
            Assert.NotEqual("fallback", id);
            if (id == "best") bests++;
        }
        Assert.InRange(bests, 60, 140);
    }

    [Fact]
    public void AdManagerConfiguresRefillsShowsAndNotifiesTheClose() {
        new GameObject("ProcedureManager").AddComponent<ProcedureManager>();
        new GameObject("RevMob").AddComponent<RevMobAds.RevMobGameObject>();
        var go = new GameObject("Ads");
        var ads = go.AddComponent<AdManager>();
        Engine.Frame(0.1f);
        // Disables the chartboost plugin and sets up two locations. Location "here" allows one
        // impression, has a 2.5-second interval, a 1-second delay and random mode, with a
        // nagscreen fallback and a RevMob provider of weight 4. Location "off" is disabled and has
        // an unknown mode. The assertions expect the fallback flag to give the first provider
        // weight 0.
        ads.Configure(XElement.Parse("<adconf><plugins><plugin id=\"chartboost\" enabled=\"false\"/></plugins><tags><tag pro-only=\"yes\"/></tags>"
            + "<locations><location id=\"here\" maximpressions=\"1\" interval=\"2.5\" delay=\"1\" mode=\"random\">"
            + "<provider plugin=\"nagscreen\" fallback=\"true\" nagscreen=\"Nag\"/><provider plugin=\"revmob\" weight=\"4\"/></location>"
            + "<location id=\"off\" enabled=\"false\" mode=\"bogus\"/></locations></adconf>"));
        Assert.False(ChartboostAdPlugin.instance.enabled);
        var here = ads.GetLocationById("here");
        Assert.Equal(1, here.maxImpressions);
        Assert.Equal(2.5f, here.interval);
        Assert.Equal(AdLocation.Mode.Random, here.mode);
        Assert.Equal(0f, here.providers[0].weight);
        Assert.Equal("Nag", here.providers[0].Get<string>("nagscreen"));
        Assert.Same(RevMobAdPlugin.instance, here.providers[1].plugin);
        Assert.False(ads.GetLocationById("off").enabled);

        // While haveAds is false Refill fills no units; once it is true, a refill and one frame
        // give the nagscreen provider a DummyAdUnit.
        ads.Refill();
        Assert.Null(here.providers[0].adUnit);
        ads.haveAds = true;
        ads.Refill();
        Engine.Frame(0.1f);
        Assert.IsType<DummyAdUnit>(here.providers[0].adUnit);

        AdUnit closed = null;
        ads.adUnitClosed += (unit, clicked) => closed = unit;
        // After Enter the manager is busy. With the 1-second delay, nothing has closed after 0.5
        // s, and after 0.6 s more plus one frame the RevMob unit has shown and closed. Random mode
        // skips the weight-0 fallback, so RevMob is the only choice.
        ads.Enter("here");
        Assert.False(ads.isIdle);
        Engine.Frame(0.5f);
        Assert.Null(closed);
        Engine.Frame(0.6f);
        Engine.Frame(0.1f);
        Assert.IsType<RevMobFullscreenAdUnit>(closed);
        Assert.True(ads.isIdle);
        Assert.Equal(1, here.impressions);
        // The second Enter counts a hit but shows nothing, since the one allowed impression is
        // used, so the manager stays idle.
        ads.Enter("here");
        Assert.True(ads.isIdle);
        Assert.Equal(2, here.hits);
    }

    /// <summary>
    /// Listens on a free loopback port (port 0) and answers every connection on a background
    /// thread. It reads at most 4096 bytes of the request, ignores them and sends status 200 with
    /// the given body. Being a background thread, it does not keep the test process alive.
    /// </summary>
    string ServeText(string body) {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        new Thread(() => {
            while (true) {
                using (var client = listener.AcceptTcpClient()) {
                    var stream = client.GetStream();
                    stream.Read(new byte[4096], 0, 4096);
                    var b = Encoding.UTF8.GetBytes(body);
                    var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + b.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(b, 0, b.Length);
                }
            }
        }) { IsBackground = true }.Start();
        return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>
    /// Returns the error that the callbacks report. WrongState is the start value, so it comes back
    /// if neither callback fires. While a redemption runs, CanRedeem for another code gives
    /// WrongState, and WaitFor holds until it gives Ok again.
    /// </summary>
    CouponManager.Error RedeemAt(CouponManager coupons, string url, string code) {
        coupons.serviceUrl = url;
        var error = CouponManager.Error.WrongState;
        coupons.redeemSuccess += (c, payload) => error = CouponManager.Error.Ok;
        coupons.redeemFailed += (c, e) => error = e;
        Assert.Equal(CouponManager.Error.Ok, coupons.Redeem(code));
        Assert.Equal(CouponManager.Error.WrongState, coupons.CanRedeem("other"));
        WaitFor(() => coupons.CanRedeem("other") == CouponManager.Error.Ok);
        return error;
    }

    [Fact]
    public void CouponManagerReportsServerAnswersAndKeepsRedeemedCodes() {
        new GameObject("ProcedureManager").AddComponent<ProcedureManager>();
        var coupons = new GameObject("Coupons").AddComponent<CouponManager>();
        coupons.store = coupons.gameObject.AddComponent<Store>();
        // Text that is not JSON, JSON without a status, an empty body and an unknown status each
        // end as a server error.
        Assert.Equal(CouponManager.Error.ServerError, RedeemAt(coupons, ServeText("not json"), "a"));
        Assert.Equal(CouponManager.Error.ServerError, RedeemAt(coupons, ServeText("{\"answer\": 1}"), "a"));
        Assert.Equal(CouponManager.Error.ServerError, RedeemAt(coupons, ServeText(""), "a"));
        Assert.Equal(CouponManager.Error.ServerError, RedeemAt(coupons, ServeText("{\"status\": \"revoked\"}"), "a"));
        // The code "  Big " is expected to be kept trimmed and lower-cased as big, and lookups do
        // the same, so GetPayload("BIG") finds "gems". "small" is stored with no payload.
        Assert.Equal(CouponManager.Error.Ok, RedeemAt(coupons, ServeText("{\"status\": \"success\", \"payload\": \"gems\"}"), "  Big "));
        Assert.Equal(CouponManager.Error.Ok, RedeemAt(coupons, ServeText("{\"status\": \"success\"}"), "small"));

        Assert.Equal(new[] { "big", "small" }, coupons.GetCoupons());
        Assert.Equal("gems", coupons.GetPayload("BIG"));
        // ConsumeCoupon succeeds once, then the code and its payload are gone.
        Assert.True(coupons.ConsumeCoupon("big"));
        Assert.False(coupons.ConsumeCoupon("big"));
        Assert.Null(coupons.GetPayload("big"));
        Assert.Equal(new[] { "small" }, coupons.GetCoupons());
    }

    /// <summary>
    /// Target of the synchronizer's message: the test expects Synced to be called by name with the
    /// store that was updated.
    /// </summary>
    class Receiver : MonoBehaviour {
        public Store received;
        void Synced(Store store) { received = store; }
    }

    [Fact]
    public void RemoteSyncRetriesFailuresThenWaitsTheRefreshInterval() {
        new GameObject("ProcedureManager").AddComponent<ProcedureManager>();
        var go = new GameObject("Config");
        // The object stays inactive while the store and synchronizer are added and given their
        // url, target and message, so all are set before activation.
        go.SetActive(false);
        var store = go.AddComponent<Store>();
        var sync = go.AddComponent<RemoteSynchronizer>();
        // Nothing listens on loopback port 1, so every fetch fails.
        sync.url = "http://127.0.0.1:1/config.xml";
        sync.target = new GameObject("Receiver");
        var receiver = sync.target.AddComponent<Receiver>();
        sync.message = "Synced";
        go.SetActive(true);
        Engine.Frame(0.1f);
        // After the first 0.1-second frame, the next sync is expected one second later, at 1.1.
        Assert.Equal(1.1f, sync.nextRemoteSyncTime, 3);

        // Each pass runs half-second frames, sleeping for the network, until nextRemoteSyncTime
        // moves. Failures 1 to 5 retry after 5 seconds, and the sixth waits the 600-second refresh
        // interval.
        for (int failure = 1; failure <= 6; failure++) {
            float before = sync.nextRemoteSyncTime;
            for (int i = 0; i < 500 && sync.nextRemoteSyncTime == before; i++) {
                Engine.Frame(0.5f);
                Thread.Sleep(10);
            }
            Assert.False(sync.lastRemoteSyncOk);
            Assert.Equal(failure < 6 ? 5f : 600f, sync.nextRemoteSyncTime - Time.time, 1);
        }
        Assert.False(sync.remoteSyncOk);

        // A working server now serves remote.xml. The 600-second frame reaches the next sync,
        // which merges the value 9 into the store, hands the store to the receiver and again sets
        // the next sync 600 seconds ahead.
        var url = StartServer("");
        WriteFile("remote.xml", "<store><entry type=\"int\" key=\"MaxContinuesPerRun\" value=\"9\"/></store>");
        sync.url = url + "/remote.xml";
        Engine.Frame(600);
        WaitFor(() => sync.lastRemoteSyncOk);
        Assert.Equal(9, store.Get<int>("MaxContinuesPerRun"));
        Assert.Same(store, receiver.received);
        Assert.Equal(600f, sync.nextRemoteSyncTime - Time.time, 1);
    }

    [Fact]
    public void FetchGivesUpAfterItsTimeoutInGameTime() {
        new GameObject("ProcedureManager").AddComponent<ProcedureManager>();
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        var www = new ProcedureWww("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/", 2);
        www.Start();
        Engine.Frame(0.1f);
        Thread.Sleep(200);
        Engine.Frame(1.5f);
        Assert.False(www.IsFinished());
        Engine.Frame(1);
        Assert.True(www.IsFinished());
        Assert.False(www.success);
        silent.Stop();
    }
}
