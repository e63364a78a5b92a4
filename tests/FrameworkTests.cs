// Sound, the other forms, app focus, the UI framework, pools and helpers, UI
// components and the dev scripts. Components are made on the host's canvas.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using Stubs;
using UGCFramework;
using UIGF;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests build forms through UIManager, or build bare components on the host canvas, and check
    /// their texts, visibility, timing and server effects.
    /// </summary>
    public class FrameworkTests
    {
        /// <summary>
        /// The object is parented without keeping world position, so it sits at the parent's local
        /// origin. Components are added in the given order, so a later one can find an earlier one.
        /// </summary>
        static GameObject Ui(Transform parent, string name, float w, float h, params Type[] comps)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            ((RectTransform)go.transform).sizeDelta = new Vector2(w, h);
            foreach (var t in comps) go.AddComponent(t);
            return go;
        }

        /// <summary>A component with the default children of its serialized fields, under the canvas.</summary>
        static T Make<T>(World w, string nodes = "{}") where T : Component =>
            UnityEngine.Object.Instantiate(PrefabLoader.Build(typeof(T).Name,
                JsonMapper.ToObject("{\"type\":\"" + typeof(T).Name + "\",\"nodes\":" + nodes + "}")), w.Host.Canvas.transform).GetComponent<T>();

        /// <summary>
        /// The child path is relative to the component's transform. Find throws if the child or its
        /// Text is missing.
        /// </summary>
        static string Txt(Component c, string child) => c.transform.Find(child).GetComponent<Text>().text;
        static bool On(Component c, string child) => c.transform.Find(child).gameObject.activeSelf;
        /// <summary>
        /// The id is read from the UserInfoModel singleton on each use, so it follows the logged-in
        /// user.
        /// </summary>
        static string Uid => UserInfoModel.Instance.UserId;

        // ---- sound ----
        [Fact]
        public void TheStartMusicAndTheClickSoundPlayFromTheLoadedClips()
        {
            using var w = World.AtMain();
            // The music request is still recorded even though it was made before the clips had
            // loaded.
            Assert.Contains("BGM_main", AudioSource.Played);     // asked for before the clips were in
            AudioSource.Played.Clear();
            w.Click("MainUI/_uipad/_imgHead");
            // After clearing, one click on the head image plays exactly the click sound.
            Assert.Equal(new[] { "click" }, AudioSource.Played);
            // Switched off, neither plays: AccountTests.SoundSwitchesAreKeptAcrossARestart.
        }

        // ---- other forms (they have no button in the game: UIManager.OpenUiForm is their start) ----
        [Fact]
        public void TotalRedUiShowsTheBalanceTipsBelow100AndGoesToCash()
        {
            using var w = World.AtMain();
            var form = UIManager.Instance.OpenUiForm<TotalRedUI>();
            w.Wait(0.5f);
            // A balance of 0 shows as 0 yuan, and the cash button below 100 gives a tip instead of
            // moving on.
            Assert.Equal("0<size=100>元</size>", Txt(form, "_txt"));
            w.Click("TotalRedUI/_btnCC");
            Assert.Equal("满100元可提现", w.Host.CurrentTip());

            // Setting the server cash to 1000000 shows 100 after reopening, so the display is cash
            // / 10000.
            w.Server.GetUser(Uid).Cash = 1000000;
            w.Click("TotalRedUI/_btnClose_Base");
            // The wait lets the close finish. Reopening returns the same form object, and the form
            // refreshes its balance on open.
            w.Wait(3);
            UIManager.Instance.OpenUiForm<TotalRedUI>();
            w.Wait(0.5f);
            Assert.Equal("100<size=100>元</size>", Txt(form, "_txt"));
            w.Click("TotalRedUI/_btnCC");
            Assert.Null(w.Host.CurrentTip());
            w.Click("TotalRedUI/_btnGoCash");
            w.Wait(0.5f);
            Assert.NotNull(w.Host.Find("CashUI"));
            // Going to cash opens CashUI and hides this form.
            Assert.False(form.gameObject.activeSelf);
            w.Click("CashUI/_btnClose_Base");                   // CashUI.IsInWeb is static: leave it false
        }

        [Fact]
        public void BxBindRedEnvelopeAndFreeCoinFormsDoWhatTheirCodeSays()
        {
            using var w = World.AtMain();
            var bx = UIManager.Instance.OpenUiForm<BxBindUI>();
            // The bind button opens the official page when the partner package is not installed.
            w.Click("BxBindUI/_btnBind");                        // partner app not installed: its page
            Assert.EndsWith("/page/official", Application.OpenedUrls.Last());
            Device.InstalledApps.Add("com.coinstation.bixiang");
            // Refusing the bind path makes the server reply with that message, which the form
            // shows as a tip while staying open.
            w.Server.Refuse("/bind/bx", "绑定失败");           // refused: the server's message, the form stays
            w.Click("BxBindUI/_btnBind");
            w.Wait(1);
            Assert.Equal("绑定失败", w.Host.CurrentTip());
            Assert.True(bx.gameObject.activeSelf);
            w.Server.Unrefuse("/bind/bx");
            w.Click("BxBindUI/_btnBind");
            w.Wait(1);
            Assert.Equal("恭喜您绑定成功", w.Host.CurrentTip());
            // A successful bind stores "bx_" plus the device serial as the user's BxId, then
            // closes the form.
            Assert.Equal("bx_" + Device.Serial, w.Server.GetUser(Uid).BxId);
            Assert.False(bx.gameObject.activeSelf);

            var red = UIManager.Instance.OpenUiForm<RedEnvlopUI>();
            w.Wait(2.9f);
            // The envelope's close button is hidden until about three seconds after opening; it is
            // checked at 2.9 and at 3.1 seconds.
            Assert.False(On(red, "_btnClose_Base"));
            w.Wait(0.2f);
            Assert.True(On(red, "_btnClose_Base"));
            int cash = w.Server.GetUser(Uid).Cash, shown = UserInfoModel.Instance.UserCash;
            w.Click("RedEnvlopUI/_btnOpen");
            w.Wait(1);
            // Opening adds 3000 both on the server and in the local model, then closes the form.
            Assert.Equal(cash + 3000, w.Server.GetUser(Uid).Cash);
            Assert.Equal(shown + 3000, UserInfoModel.Instance.UserCash);
            Assert.False(red.gameObject.activeSelf);

            var free = UIManager.Instance.OpenUiForm<FreeCoinUI>();
            w.Click("FreeCoinUI/_btnClose_Base");
            w.Wait(0.5f);
            Assert.False(free.gameObject.activeSelf);
        }

        // ---- app focus ----
        [Fact]
        public void LeavingStartsASplashAndReturningAfterTenSecondsFetchesOnlineInfo()
        {
            using var w = World.AtMain();
            // Opening the online panel registers its listener for the app coming back into focus.
            w.Click("MainUI/_uipad/_btnOnlineReward");          // the online panel listens for the return
            int Fetches() => w.Server.RequestLog.Count(r => r.StartsWith("/online/index"));
            int splashes = AdStandIn.SplashesShown, fetches = Fetches();
            w.Host.Focus(false);
            w.Wait(2);
            // Losing focus shows one splash ad.
            Assert.Equal(splashes + 1, AdStandIn.SplashesShown);
            w.Host.Focus(true);
            w.Wait(1);
            // Coming back within 10 seconds makes no new /online/index request.
            Assert.Equal(fetches, Fetches());                    // back within 10 s

            w.Host.Focus(false);
            w.Wait(11);
            w.Host.Focus(true);
            w.Wait(1);
            // After 11 seconds away, returning fetches online info again.
            Assert.True(Fetches() > fetches);

            // While a reward ad is playing, losing focus shows no splash.
            AdManager.Instance.RequestReward(true, _ => { });   // leaving while an ad plays: no splash
            splashes = AdStandIn.SplashesShown;
            w.Host.Focus(false);
            w.Wait(2);
            Assert.Equal(splashes, AdStandIn.SplashesShown);
        }

        // ---- UI framework ----
        [Fact]
        public void UiManagerCachesFormsAndBaseUiFormHidesOrDestroysAfterItsAnimation()
        {
            using var w = World.AtMain();
            var ui = UIManager.Instance;
            var free = ui.OpenUiForm<FreeCoinUI>();
            // A second open returns the cached form, and only one instance exists on the canvas.
            Assert.Same(free, ui.OpenUiForm<FreeCoinUI>());
            Assert.Single(w.Host.Canvas.GetComponentsInChildren<FreeCoinUI>(true));
            Assert.Same(free, ui.GetLastUI());
            // The form's main node starts at scale 0 and reaches 1 within 0.4 seconds.
            Assert.Equal(0f, free.MainForm.localScale.x);
            w.Wait(0.4f);
            Assert.Equal(1f, free.MainForm.localScale.x, 3);     // popped in

            var red = ui.OpenUiForm<TotalRedUI>();
            Assert.Same(red, ui.GetLastUI());
            red.Close();
            w.Wait(0.2f);
            // The close animation runs between 0.2 and 0.4 seconds. Only when it ends is the form
            // hidden, and the previous form becomes the last UI again.
            Assert.True(red.gameObject.activeSelf);               // still shrinking
            w.Wait(0.2f);
            Assert.False(red.gameObject.activeSelf);
            // A hidden form stays registered, so GetExistsUiForm still returns it.
            Assert.Same(red, ui.GetExistsUiForm<TotalRedUI>());
            Assert.Same(free, ui.GetLastUI());
            ui.OpenUiForm<TotalRedUI>();
            ui.CloseUiForm<TotalRedUI>();
            w.Wait(0.4f);
            Assert.Same(red, ui.OpenUiForm<TotalRedUI>());       // the hidden form again, no copy
            Assert.Single(w.Host.Canvas.GetComponentsInChildren<TotalRedUI>(true));

            // In Destroy mode the object is gone after the animation, and Unity's null comparison
            // reports it as null. The manager forgets the form too.
            free.CloseMode = UiCloseMode.Destroy;
            free.Close();
            w.Wait(0.4f);
            Assert.True(free == null);
            Assert.Null(ui.GetExistsUiForm<FreeCoinUI>());
            var bx = ui.OpenUiForm<BxBindUI>();
            // With the animation off, Close hides the form at once.
            bx.CloseAnimation = false;
            bx.Close();
            Assert.False(bx.gameObject.activeSelf);

            // CloseAll removes every form, the hidden ones and MainUI included, from both the
            // manager and the scene.
            ui.CloseAll();
            w.Wait(0.4f);
            Assert.Null(ui.GetExistsUiForm<MainUI>());
            Assert.Null(w.Host.Find("MainUI"));
            Assert.Null(w.Host.Find("TotalRedUI"));
        }

        // ---- pools and helpers ----
        class Ref : IReference { }
        /// <summary>
        /// These two empty reference types exist only to check that a list accepts one type and
        /// refuses another.
        /// </summary>
        class OtherRef : IReference { }

        [Fact]
        public void ReferenceListCountsAndRefusesADoubleRelease()
        {
            var list = new ReferenceList(typeof(Ref));
            var a = list.Acquire<Ref>();
            var b = (Ref)list.Acquire();
            // Two acquires on an empty list each create an object, so the using, acquire and add
            // counts are all 2.
            Assert.Equal((2, 2, 2), (list.UsingReferenceCount, list.AcquireReferenceCount, list.AddReferenceCount));
            list.Release(a);
            // A second release of the same object throws and leaves the counts as they were: 1 in
            // use and 1 release.
            Assert.Throws<FrameworkException>(() => list.Release(a));
            Assert.Equal((1, 1), (list.UsingReferenceCount, list.ReleaseReferenceCount));
            // The released object is handed out again, so the add count stays 2.
            Assert.Same(a, list.Acquire<Ref>());
            Assert.Equal(2, list.AddReferenceCount);
            Assert.ThrowsAny<Exception>(() => list.Acquire<OtherRef>());
            Assert.Throws<FrameworkException>(() => list.Add<OtherRef>(1));
            // Adding 3 brings the add count to 5. Remove(10) only removes the 3 free objects,
            // because a and b are in use.
            list.Add<Ref>(3);
            list.Remove(10);
            Assert.Equal((5, 3), (list.AddReferenceCount, list.RemoveReferenceCount));
            list.Release(a);
            list.Release(b);
            list.RemoveAll();
            // Once a and b are released, RemoveAll drops both, which makes 5 removals in total.
            Assert.Equal((0, 5), (list.UsingReferenceCount, list.RemoveReferenceCount));
        }

        [Fact]
        public void ObjectPoolKeepsSizeObjectsAndMakesTheRest()
        {
            int made = 0;
            // The pool keeps at most two free objects and calls the factory whenever none is free.
            var pool = new ObjectPool<object>(() => { made++; return new object(); }, 2);
            var a = pool.Acquire(); var b = pool.Acquire(); var c = pool.Acquire();
            pool.Release(a); pool.Release(b); pool.Release(c);   // c finds no free slot
            // Freed objects come back in the order they were released. c was dropped, so the third
            // acquire makes a fourth object.
            Assert.Same(a, pool.Acquire());
            Assert.Same(b, pool.Acquire());
            Assert.NotSame(c, pool.Acquire());
            Assert.Equal(4, made);
            // A size of 0 is refused.
            Assert.ThrowsAny<Exception>(() => new ObjectPool<object>(() => null, 0));
        }

        [Fact]
        public void ComparerAsciiSortsOrdinally()
        {
            var l = new List<string> { "b", "_", "B", "a", "10", "9", "A", null };
            l.Sort(new ComparerASCII());
            // Comparison is by character code: null comes first, then digits, upper case, '_' and
            // lower case. "10" sorts before "9" because '1' is less than '9'.
            Assert.Equal(new[] { null, "10", "9", "A", "B", "_", "a", "b" }, l);
        }

        [Fact]
        public void JsonExtensionFallsBackToDefaults()
        {
            var j = JsonMapper.ToObject("{\"s\":\"x\",\"n\":5,\"f\":\"false\",\"b\":1,\"z\":0,\"d\":2.5,\"e\":\"1.5E3\",\"nul\":null}");
            // Missing keys and null values give the default, which is "" when none is passed. A
            // null JsonData also gives the default.
            Assert.Equal(("x", "", "d", "d"), (j.TryGetString("s"), j.TryGetString("no"), j.TryGetString("no", "d"), j.TryGetString("nul", "d")));
            Assert.Equal("d", ((JsonData)null).TryGetString("s", "d"));
            Assert.Equal((5, 0, 7), (j.TryGetInt("n"), j.TryGetInt("no"), j.TryGetInt("no", 7)));
            // The string "false" makes TryGetLong fall back to its default 3, while
            // TryGetIntInFalse reads it as 0.
            Assert.Equal((3L, 0, 5L), (j.TryGetLong("f", 3), j.TryGetIntInFalse("f", 3), j.TryGetLong("n")));
            Assert.Equal((2f, 2.5f), (j.TryGetFloat("f", 2), j.TryGetFloat("d")));
            // The double getter parses the string "1.5E3" as 1500, and the WithFalse variant reads
            // "false" as 0.
            Assert.Equal((0d, 1500d), (j.TryGetDoubleWithFalse("f"), j.TryGetDouble("e")));
            // 1 reads as true and 0 as false. A missing key gives false unless a default is
            // passed.
            Assert.Equal((true, false, false, true), (j.TryGetBool("b"), j.TryGetBool("z"), j.TryGetBool("no"), j.TryGetBool("no", true)));
        }

        [Fact]
        public void PlayDataManagerFlagsAndClamps()
        {
            using var w = new World();
            Assert.False(PlayDataManager.IsMainTeach);
            // Power is clamped to the range 0 to 20.
            PlayDataManager.IsMainTeach = false;                  // any assignment sets the flag
            Assert.True(PlayDataManager.IsMainTeach);
            PlayDataManager.Power = 25;
            Assert.Equal(20, PlayDataManager.Power);
            PlayDataManager.Power = -3;
            Assert.Equal(0, PlayDataManager.Power);
            // An empty stored channel reads as Q1002. A stored channel wins over the device's, and
            // once the key is deleted the device channel is used.
            PlayerPrefs.SetString("Channels", "");
            Assert.Equal(Channel.Q1002, PlayDataManager.Channel);
            PlayDataManager.Channel = Channel.Q1005;
            Assert.Equal(Channel.Q1005, PlayDataManager.Channel);
            PlayerPrefs.DeleteKey("Channels");
            Device.Channel = "Q1009";
            Assert.Equal(Channel.Q1009, PlayDataManager.Channel);
        }

        [Fact]
        public void ChannelUtilsAsksTheDevice()
        {
            using var w = new World();
            Device.Channel = "Q1007";
            Assert.Equal(("Q1007", Channel.Q1007), (ChannelUtils.GetChannel(), ChannelUtils.GetChannelEnum()));
            // An empty device channel gives Q1002.
            Device.Channel = "";
            Assert.Equal(Channel.Q1002, ChannelUtils.GetChannelEnum());
        }

        // ---- UI components ----
        [Fact]
        public void HoleLetsClicksThroughInsideItsRect()
        {
            using var w = new World();
            var canvas = w.Host.Canvas.transform;
            var below = Ui(canvas, "below", 1080, 1920, typeof(Image));
            int clicks = 0;
            UGUIEventListener.Get(below).onClick = _ => clicks++;
            var holeGo = Ui(canvas, "hole", 200, 200, typeof(Hole));
            // The shade is the hole's own child and covers the screen, so outside the hole it
            // catches clicks.
            Ui(holeGo.transform, "shade", 1080, 1920, typeof(Image));     // the hole's own shade, in the way outside it
            var hole = holeGo.GetComponent<Hole>();
            Vector2 inside = Pointer.ScreenPosition(holeGo), outside = inside + new Vector2(300, 0);
            // A ray hitting inside the rect is reported invalid, so it passes through to the image
            // below. Outside the rect it is valid.
            Assert.Equal((false, true), (hole.IsRaycastLocationValid(inside, null), hole.IsRaycastLocationValid(outside, null)));
            Pointer.ClickAt(inside);
            Assert.Equal(1, clicks);
            hole.enabled = false;
            // A disabled hole counts every point as valid and lets nothing through.
            Assert.True(hole.IsRaycastLocationValid(inside, null));
        }

        [Fact]
        public void HoleImageDrawsWhereTheMaskBitsAreNotSet()
        {
            using var w = new World();
            var m1 = Ui(w.Host.Canvas.transform, "m1", 100, 100, typeof(Image), typeof(Mask));
            var m2 = Ui(m1.transform, "m2", 100, 100, typeof(Image), typeof(Mask));
            HoleImage Hole(GameObject parent) => Ui(parent.transform, "h", 50, 50, typeof(HoleImage)).GetComponent<HoleImage>();
            var e2 = StencilMaterial.Find(Hole(m2).materialForRendering);
            // With two nested masks the stencil id is 1 | 2 = 3. The hole reads those bits, writes
            // none, draws where they differ (NotEqual) and keeps the buffer as it is.
            Assert.Equal((3, 3, 0, CompareFunction.NotEqual, StencilOp.Keep), (e2.stencilId, e2.readMask, e2.writeMask, e2.compareFunction, e2.operation));
            var e1 = StencilMaterial.Find(Hole(m1).materialForRendering);
            // Under one mask the id and read mask are 1.
            Assert.Equal((1, 1, CompareFunction.NotEqual), (e1.stencilId, e1.readMask, e1.compareFunction));
            Assert.Null(StencilMaterial.Find(Hole(w.Host.Canvas).materialForRendering));   // no mask above
            var off = Hole(m2);
            // With maskable off, no stencil material is used.
            off.maskable = false;
            Assert.Null(StencilMaterial.Find(off.materialForRendering));
        }

        [Fact]
        public void CircleImageIsAFanOfSegmentsUpToFillPercent()
        {
            using var w = new World();
            var c = Ui(w.Host.Canvas.transform, "c", 200, 100, typeof(CircleImage)).GetComponent<CircleImage>();
            var vh = c.BuildMesh();
            Assert.Equal((41, 120), (vh.Vertices.Count, vh.Indices.Count));   // centre + 40 rim points; 39 + closing triangle
            Assert.Equal(Vector3.zero, vh.Vertices[0].position);
            // On a 200x100 rect the radius is 50, half the shorter side. With 40 segments of 9
            // degrees each, rim point 10 lies at 90 degrees, so vertex 11 has y = 50.
            Assert.Equal(50f, vh.Vertices[1].position.x, 3);                    // radius: half the shorter side
            Assert.Equal(50f, vh.Vertices[11].position.y, 3);
            Assert.Equal(new[] { 40, 0, 1 }, vh.Indices.Skip(117));
            c.fillPercent = 0.5f;
            vh = c.BuildMesh();
            // At a fill of 0.5 there are 20 segments: 21 vertices and 19 triangles, which is 57
            // indices. Triangles wind as (i, centre, i + 1).
            Assert.Equal((21, 57), (vh.Vertices.Count, vh.Indices.Count));    // no closing triangle
            Assert.Equal(new[] { 1, 0, 2 }, vh.Indices.Take(3));
        }

        [Fact]
        public void CustomImageIsAFanThroughItsPoints()
        {
            using var w = new World();
            var c = Ui(w.Host.Canvas.transform, "c", 200, 100, typeof(CustomImage)).GetComponent<CustomImage>();
            Assert.Equal(4, c.BuildMesh().Vertices.Count);                     // no points: the plain quad
            c.allPoints = new List<Vector2> { new Vector2(0.5f, 0), new Vector2(0, 0.5f), new Vector2(-0.5f, 0) };
            var vh = c.BuildMesh();
            // Points are fractions of the rect size around its centre: (0.5, 0) times 200x100
            // gives (100, 0). Vertex 0 is the centre.
            Assert.Equal(new[] { Vector3.zero, new Vector3(100, 0), new Vector3(0, 50), new Vector3(-100, 0) }, vh.Vertices.Select(v => v.position));
            // The fan wraps from the last point back to the first: (3, 0, 1).
            Assert.Equal(new[] { 1, 0, 2, 2, 0, 3, 3, 0, 1 }, vh.Indices);
            c.sprite = Sprite.Blank("s");                                       // UVs (0,0)-(1,1): the centre samples the sprite's middle, each point its own place
            Assert.Equal(new[] { new Vector2(0.5f, 0.5f), new Vector2(1, 0.5f), new Vector2(0.5f, 1), new Vector2(0, 0.5f) }, c.BuildMesh().Vertices.Select(v => v.uv0));
        }

        [Fact]
        public void RayCasterPassPassesTheClickToWhatLiesBelow()
        {
            using var w = new World();
            var canvas = w.Host.Canvas.transform;
            var below = Ui(canvas, "below", 200, 200, typeof(Image));
            int clicks = 0, topClicks = 0;
            UGUIEventListener.Get(below).onClick = _ => clicks++;
            var top = Ui(canvas, "top", 1080, 1920, typeof(Image), typeof(RayCasterPass));
            UGUIEventListener.Get(top).onClick = _ => topClicks++;
            // The click goes to the top object, which ClickAt returns, and is also passed down to
            // the image below.
            Assert.Same(top, Pointer.ClickAt(Pointer.ScreenPosition(below)));
            Assert.Equal((1, 1), (clicks, topClicks));
            Pointer.ClickAt(Pointer.ScreenPosition(below) + new Vector2(300, 0));
            // Where nothing lies below, only the top object receives the click.
            Assert.Equal((1, 2), (clicks, topClicks));
        }

        [Fact]
        public void TextNonBreakingSpaceReplacesSpaces()
        {
            using var w = new World();
            var t = Ui(w.Host.Canvas.transform, "t", 100, 30, typeof(TextNonBreakingSpace)).GetComponent<Text>();
            t.text = "满 100 元 可提现";
            // The spaces are replaced when the text is set.
            Assert.Equal("满\u00A0100\u00A0元\u00A0可提现", t.text);
        }

        [Fact]
        public void TipsGrowInHoldAndHideAndAreReused()
        {
            using var w = new World();
            TipsManager.Instance.OpenTips("第一条\n第二行");
            var tip = w.Host.Canvas.GetComponentInChildren<Tips>();
            var rt = (RectTransform)tip.transform;
            // The tip opens at scale 0, and its height is the text's preferred height plus 30.
            Assert.Equal(Vector3.zero, rt.localScale);
            Assert.Equal(tip.GetComponentInChildren<Text>().preferredHeight + 30, rt.sizeDelta.y);
            w.Wait(0.2f);
            Assert.Equal(1f, rt.localScale.x, 3);
            // The tip is still showing at 2.5 seconds and is hidden by 2.8.
            w.Wait(2.3f);
            Assert.True(tip.gameObject.activeSelf);
            w.Wait(0.3f);
            Assert.False(tip.gameObject.activeSelf);
            TipsManager.Instance.OpenTips("又一条");
            Assert.Equal("又一条", w.Host.CurrentTip());
            // A later tip reuses the same Tips object.
            Assert.Single(w.Host.Canvas.GetComponentsInChildren<Tips>(true));
        }

        [Fact]
        public void TipsManagerOpensAndClosesOneLoadingIndicator()
        {
            using var w = new World();
            TipsManager.Instance.OpenLoading();
            var loading = TipsManager.LoadingObj;
            Assert.True(loading.activeSelf);
            // The loading indicator is placed as the last child of the canvas, which draws it on
            // top.
            Assert.Equal(w.Host.Canvas.transform.childCount - 1, loading.transform.GetSiblingIndex());
            w.Wait(0.25f);
            Assert.NotEqual(0f, loading.transform.GetChild(0).localEulerAngles.z);     // the ring turns
            TipsManager.Instance.CloseLoading();
            Assert.False(loading.activeSelf);
            TipsManager.Instance.OpenLoading();
            // Reopening shows the same object again.
            Assert.Same(loading, TipsManager.LoadingObj);
            Assert.True(loading.activeSelf);
        }

        [Fact]
        public void StageItemShowsPassedOrNext()
        {
            using var w = new World();
            // The "" key in the nodes JSON sets the serialized _colorPrev on the root to red.
            var item = Make<StageItem>(w, "{\"\":{\"set\":{\"_colorPrev\":[1,0,0,1]}}}");
            item.SetData(true, 3);
            Assert.Equal(("3", true, false), (Txt(item, "_txtStage"), On(item, "_objPrev"), On(item, "_objNext")));
            // Passed stages show the previous marker and use _colorPrev for the text; the next
            // stage shows white text.
            Assert.Equal(Color.red, item.transform.Find("_txtStage").GetComponent<Text>().color);
            item.SetData(false, 4);
            Assert.Equal(("4", false, true), (Txt(item, "_txtStage"), On(item, "_objPrev"), On(item, "_objNext")));
            Assert.Equal(Color.white, item.transform.Find("_txtStage").GetComponent<Text>().color);
        }

        [Fact]
        public void SignUiItemShowsEachStatus()
        {
            using var w = new World();
            var item = Make<SignUIItem>(w);
            item.SetData(1500, 2, SignStatu.Arrival);
            Assert.Equal(("1500", "2", true, false, false), (Txt(item, "_txtDiamonds"), Txt(item, "_txtDays"), On(item, "_objNormal"), On(item, "_objDisable"), On(item, "_objReceived")));
            w.Wait(0.3f);
            // A claimable day pulses, reaching about 1.1 times its scale at 0.3 seconds.
            Assert.Equal(1.1f, item.transform.Find("_traMain").localScale.x, 2);      // the claimable day pulses
            item.SetData(1000, 1, SignStatu.Received);
            Assert.Equal(("已签到", true), (Txt(item, "_txtDiamonds"), On(item, "_objReceived")));
            item.SetData(25000, 7, SignStatu.UnArrival);
            // A future day shows the day count and the value at 10000 per yuan: 25000 gives 2.5.
            Assert.Equal(("连续7天签到\n25000≈2.5元", true), (Txt(item, "_txtDiamonds"), On(item, "_objDisable")));
        }

        [Fact]
        public void CashItemShowsNewcomerLimitAndSelection()
        {
            using var w = new World();
            var item = Make<CashItem>(w);
            item.Init(new CashModel { Integral = 3000, CashText = "0.3元", NewComer = true });
            // The integral is followed by a fixed suffix, and a newcomer item shows its newcomer
            // badge.
            Assert.Equal(("0.3元", "3000积分可兑换", true, false, false), (Txt(item, "_txtCash"), Txt(item, "_txtDiamond"), On(item, "_objNewer"), On(item, "_objNewerGray"), On(item, "_objGray")));
            item.MainClick();
            Assert.True(On(item, "_objSelect"));
            item.SetLimit(true);
            // When limited, the item switches to the grey badge and overlay and turns the cash
            // text grey (0.5).
            Assert.Equal((false, true, true), (On(item, "_objNewer"), On(item, "_objNewerGray"), On(item, "_objGray")));
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f), item.transform.Find("_txtCash").GetComponent<Text>().color);
            item.Deselect();
            Assert.False(On(item, "_objSelect"));
        }

        [Fact]
        public void CrItemShowsEachWithdrawalStatus()
        {
            using var w = new World();
            var item = Make<CRItem>(w);
            Color Cash() => item.transform.Find("_txtCash").GetComponent<Text>().color;
            item.Init(new RecordModel { Cash = 0.3f, Channel = "微信", Status = 1, Date = "2024.01.02" });
            Assert.Equal(("+ 0.3 元", "提现至微信", "(审核中)", "2024.01.02"), (Txt(item, "_txtCash"), Txt(item, "_txtAccount"), Txt(item, "_txtStatus"), Txt(item, "_txtDate")));
            item.Init(new RecordModel { Cash = 1, Channel = "支付宝", Status = 2 });
            // Status 2 shows success with green cash text. Status 3 shows a refusal with red cash
            // text and appends the remark after a comma when one is given.
            Assert.Equal(("提现至支付宝", "(提现成功)", Color.green), (Txt(item, "_txtAccount"), Txt(item, "_txtStatus"), Cash()));
            item.Init(new RecordModel { Cash = 1, Channel = "支付宝", Status = 3, Remark = "账号有误" });
            Assert.Equal(("(已拒绝，账号有误)", Color.red), (Txt(item, "_txtStatus"), Cash()));
            item.Init(new RecordModel { Cash = 1, Status = 3 });
            Assert.Equal("(已拒绝)", Txt(item, "_txtStatus"));
            item.Init(new RecordModel { Cash = 2, Status = 9, Date = "d" });                  // unknown: only cash and date
            // For an unknown status only the cash and date change. The status text is the one left
            // by the previous Init.
            Assert.Equal(("+ 2 元", "(已拒绝)", "d"), (Txt(item, "_txtCash"), Txt(item, "_txtStatus"), Txt(item, "_txtDate")));
        }

        // ---- dev scripts (nothing in the scene carries them; added to an object, they start) ----
        [Fact]
        public void DevScriptsRunTheirStart()
        {
            using var w = new World();
            var log = new StringWriter();
            var stderr = Console.Error;
            bool logged = Debug.unityLogger.logEnabled;
            // Error output and the Unity logger are redirected for the one frame that runs Test's
            // Start. The finally block restores them even if that frame throws.
            Console.SetError(log);
            Debug.unityLogger.logEnabled = true;
            try { Ui(w.Host.Canvas.transform, "test", 10, 10, typeof(Test)); w.Host.Frame(); }
            finally { Console.SetError(stderr); Debug.unityLogger.logEnabled = logged; }
            Assert.Contains("Error: 16666666", log.ToString());       // 11111111 + 11111111/2

            var go = Ui(w.Host.Canvas.transform, "test2", 100, 30, typeof(Timer));
            var t2 = go.AddComponent<Test2>();
            // Nothing assigns Test2's timer, so it is wired here by hand.
            t2._tmr = go.GetComponent<Timer>();
            w.Wait(14.8f);
            Assert.NotEqual("领取", go.GetComponent<Text>().text);
            w.Wait(0.4f);
            // The countdown ends between 14.8 and 15.2 seconds, and the text then becomes the
            // claim label.
            Assert.Equal("领取", go.GetComponent<Text>().text);
        }
    }
}
