// Stand-in for the game server: a small HTTP server on 127.0.0.1 that answers every NetConstant
// endpoint with {"status":0,"message":..,"data":..} shaped as the game's callbacks read it, and keeps
// each player's state in memory. It lets the game's code run; it is no rebuilt server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;

namespace GameServerStandIn
{
    /// <summary>One player's state. Amounts of cash are in 1/10000 yuan.</summary>
    public class User
    {
        public string Uid, Nickname, Avatar, Imei;
        public string WxOpenId = "", WxUnionId = "", AliAccount = "", AliNick = "", BxId = "", Phone = "";
        public int Level = 1, Cash;
        public int[] Props = new int[4];                  // ver, hor, bomb, colorBomb (server type 1..4)
        public string Day = "";                            // date the daily counters belong to
        public int PropToday, RedToday, LotFree, LotDone, Videos, LevelsToday;
        public int SignDays; public string LastSign = "", SignRid = ""; public bool SignDoubled;
        public int[] Online = new int[0];                  // per tier: 0 waiting, 1 reached, 2 claimed
        public Dictionary<int, bool> RndReceived = new Dictionary<int, bool>();
        public int LastRndLevel;
        public Dictionary<string, int> GameReds = new Dictionary<string, int>();   // rp_id -> amount, removed once doubled
        public HashSet<int> StageClaimed = new HashSet<int>();
        public int Pieces, FdCount;
        public int[] Gods = new int[6];                    // lucky bag prizes by id - 1
        public List<Dividend> Dividends = new List<Dividend>();
        public List<CashRecord> Records = new List<CashRecord>();
        public bool NewbieCashUsed, NewerTaken;
        public HashSet<string> TasksClaimed = new HashSet<string>();
        public int OneCash; public string OneCashBookDay = ""; public int InviteNums, InvitesWatched;
        public int InviteStage = 1, StageEarning = 5000; public bool IsChannel;
    }

    public class Dividend { public string Id; public long Deadline; public int Integral; public bool Paid; }
    public class CashRecord { public string Account; public double Amount; public string CreatedAt; public int Status = 1; public string Remark = ""; }

    public class GameServer
    {
        // ---- knobs (settable from tests; Program maps the command line onto them) ----
        /// <summary>VersionCheck "update": 1 no update, 2 an update is offered.</summary>
        public int Update = 1;
        /// <summary>With Update = 2: a forced update (sent as force = 2).</summary>
        public bool ForceUpdate;
        public string UpdateVersion = "1.0.1";
        public string UpdateContent = "发现新版本：\n1. 修复已知问题\n2. 优化游戏体验";
        /// <summary>VersionCheck "isCheck": 1 makes the client think it is under store review.</summary>
        public bool InCheck;
        /// <summary>ConfCheck "ver"; anything but "4" makes the client download ConfigNames.</summary>
        public string ConfVersion = "4";
        public List<string> ConfigNames = new List<string> { "stage", "profit", "named" };
        /// <summary>Folder whose files are served under /files/ and /conf/file/ (default: Assets/ of the repo).</summary>
        public string AssetsDir = FindAssets();
        /// <summary>Ad networks of /ad/networks, tried by the client in order.</summary>
        public string[] AdNetworks = { "toutiao", "tengxun", "kuaishou" };
        public int PropDailyMax = 10, RedDailyMax = 3, LotDaily = 6, VideoDailyMax = 100;
        public int[] OnlineMinutes = { 5, 10, 15, 20, 30 };
        public int DividendSeconds = 600, NewUserCash = 0, NewerBonus = 3000, PackageSize = 256 * 1024;
        /// <summary>Level of a new user (1..11; the stage config has 10 levels).</summary>
        public int NewUserLevel = 1;
        /// <summary>One-yuan cash state of a new user (see OneCashIndex; 1 reads as booked on an earlier day), its invitees and those of them who have watched their 10 videos.</summary>
        public int NewUserOneCash, NewUserInvites, NewUserInvitesWatched;
        public int[] SignAmounts = { 1000, 1500, 2000, 2500, 3000, 4000, 25000 };
        /// <summary>The server's clock (dates of daily counters, timestamps).</summary>
        public Func<DateTime> Clock = () => DateTime.Now;
        /// <summary>Every API request handled: "path key=value&amp;...".</summary>
        public readonly ConcurrentQueue<string> RequestLog = new ConcurrentQueue<string>();

        /// <summary>Refuse every request to PATH (a path or a full URL) with status 1 and the message.</summary>
        public void Refuse(string path, string message = "请求被拒绝") { lock (_lock) _refuse[PathOf(path)] = message; }
        public void Unrefuse(string path) { lock (_lock) _refuse.Remove(PathOf(path)); }
        /// <summary>Delay the answers of PATH by ms milliseconds (0 removes the delay).</summary>
        public void Delay(string path, int ms) { lock (_lock) { if (ms > 0) _delay[PathOf(path)] = ms; else _delay.Remove(PathOf(path)); } }

        public int Port { get; private set; }
        public string Url => "http://127.0.0.1:" + Port;
        public User GetUser(string uid) { lock (_lock) return _users.TryGetValue(uid ?? "", out var u) ? u : null; }
        public List<User> Users { get { lock (_lock) return _users.Values.ToList(); } }

        private readonly object _lock = new object(), _startLock = new object();
        private readonly Dictionary<string, User> _users = new Dictionary<string, User>();
        private readonly Dictionary<string, string> _refuse = new Dictionary<string, string>();
        private readonly Dictionary<string, int> _delay = new Dictionary<string, int>();
        private int _nextUid = 100001, _nextId = 1;
        private HttpListener _listener;
        private Thread _thread;
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, IncludeFields = true };
        private static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

        /// <summary>Starts listening on 127.0.0.1; port 0 picks a free loopback port.</summary>
        public GameServer Start(int port = 0)
        {
            lock (_startLock)
            {
                for (int attempt = 0; ; attempt++)
                {
                    int p = port;
                    if (p == 0) { var t = new TcpListener(IPAddress.Loopback, 0); t.Start(); p = ((IPEndPoint)t.LocalEndpoint).Port; t.Stop(); }
                    try { Listen(p); Port = p; return this; }
                    catch (HttpListenerException) when (port == 0 && attempt < 5) { }
                }
            }
        }

        public void Stop() { lock (_startLock) Close(); }

        private void Listen(int port)
        {
            // 127.0.0.1 always; "localhost" too where the machine lets us (so either name works in GAME_SERVER).
            HttpListener l = null;
            foreach (bool both in new[] { true, false })
            {
                l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + port + "/");
                if (both) l.Prefixes.Add("http://localhost:" + port + "/");
                try { l.Start(); break; } catch (HttpListenerException) { l.Close(); if (!both) throw; }
            }
            _listener = l;
            _thread = new Thread(() => Loop(l)) { IsBackground = true, Name = "GameServer" };
            _thread.Start();
        }

        private void Close()
        {
            var l = _listener; _listener = null;
            if (l == null) return;
            try { l.Stop(); l.Close(); } catch (Exception) { }
            _thread?.Join(2000);
        }

        private void Loop(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); } catch (Exception) { break; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            try
            {
                string path = PathOf(ctx.Request.Url.AbsolutePath);
                int delay; lock (_lock) _delay.TryGetValue(path, out delay);
                if (delay > 0) Thread.Sleep(delay);
                if (ctx.Request.HttpMethod == "GET" && ServeFile(ctx, path)) return;
                var form = ReadForm(ctx.Request);
                RequestLog.Enqueue(path + " " + string.Join("&", form.Select(kv => kv.Key + "=" + kv.Value)));
                object reply;
                lock (_lock) reply = Handle(path, form);
                if (reply == null) { Send(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("not found")); return; }
                Send(ctx, 200, "application/json; charset=utf-8", JsonSerializer.SerializeToUtf8Bytes(reply, Json));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[server] " + e);
                try { Send(ctx, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); } catch (Exception) { }
            }
        }

        private static void Send(HttpListenerContext ctx, int code, string type, byte[] body)
        {
            ctx.Response.StatusCode = code;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        // ---- plain files: config files, the upgrade package, pages, pictures ----
        private bool ServeFile(HttpListenerContext ctx, string path)
        {
            if (path.StartsWith("/conf/file/") || path.StartsWith("/files/"))
            {
                string rel = Uri.UnescapeDataString(path.StartsWith("/files/") ? path.Substring(7) : path.Substring(11));
                if (path == "/files/game.apk")
                {
                    // The upgrade package is PackageSize bytes (256 KiB by default) from a Random
                    // seeded with 1. Every download is therefore byte-identical, but it is not an
                    // installable package, even though it is sent with the Android package content
                    // type.
                    var apk = new byte[PackageSize];
                    new Random(1).NextBytes(apk);
                    Send(ctx, 200, "application/vnd.android.package-archive", apk);
                    return true;
                }
                string file = FindFile(rel);
                if (file == null) { Send(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("no such file: " + rel)); return true; }
                Send(ctx, 200, file.EndsWith(".json") ? "application/json; charset=utf-8" : "application/octet-stream", File.ReadAllBytes(file));
                return true;
            }
            // Every path under /img/ gets the same embedded PNG, whatever name it asks for.
            // Avatars, lottery icons, pieces and the teacher picture all come back as that one
            // image.
            if (path.StartsWith("/img/")) { Send(ctx, 200, "image/png", Png); return true; }
            string page = path switch
            {
                "/page/invite-tips" => "<h3>邀请规则</h3><p>邀请好友一起玩，好友每日活跃即可为你带来分红收益。</p><p><a href=\"closeschema://close\">关闭</a></p>",
                "/page/official" => "<h3>开心趣消除</h3><p>官方下载页（本地替身）。</p><p><a href=\"/files/game.apk\">下载安装包</a></p>",
                "/page/invite" => "<h3>邀请你一起玩</h3><p>邀请人：" + WebUtility.HtmlEncode(ctx.Request.QueryString["uid"] ?? "") + "</p>",
                _ => null
            };
            if (page == null) return false;
            Send(ctx, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes("<!DOCTYPE html><html><head><meta charset=\"utf-8\"></head><body>" + page + "</body></html>"));
            return true;
        }

        /// <summary>A relative path under AssetsDir, or else the first file whose name (or name without extension) matches.</summary>
        private string FindFile(string rel)
        {
            if (string.IsNullOrEmpty(AssetsDir) || !Directory.Exists(AssetsDir) || rel.Contains("..")) return null;
            string exact = Path.Combine(AssetsDir, rel);
            if (File.Exists(exact)) return exact;
            string name = Path.GetFileName(rel), stem = Path.GetFileNameWithoutExtension(rel);
            var all = Directory.EnumerateFiles(AssetsDir, "*", SearchOption.AllDirectories).OrderBy(f => f.Length).ToList();
            return all.FirstOrDefault(f => Path.GetFileName(f) == name)
                ?? all.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == stem && !f.EndsWith(".meta"));
        }

        private static string FindAssets()
        {
            for (var d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "Game.slnx")) || Directory.Exists(Path.Combine(d.FullName, ".git")))
                    return Path.Combine(d.FullName, "Assets");
            return Path.Combine(Directory.GetCurrentDirectory(), "Assets");
        }

        // ---- request bodies: url-encoded (WWWForm) or multipart, plus the query string ----
        private static Dictionary<string, string> ReadForm(HttpListenerRequest req)
        {
            var form = new Dictionary<string, string>();
            foreach (string k in req.QueryString.AllKeys) if (k != null) form[k] = req.QueryString[k];
            if (!req.HasEntityBody) return form;
            byte[] body; using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }
            string type = req.ContentType ?? "";
            if (type.StartsWith("multipart/form-data"))
            {
                string boundary = "--" + type.Split("boundary=")[1].Trim('"');
                foreach (var part in Encoding.UTF8.GetString(body).Split(boundary))
                {
                    int head = part.IndexOf("\r\n\r\n");
                    int n = part.IndexOf("name=\"");
                    if (head < 0 || n < 0 || n > head) continue;
                    string key = part.Substring(n + 6, part.IndexOf('"', n + 6) - n - 6);
                    string val = part.Substring(head + 4);
                    form[key] = val.EndsWith("\r\n") ? val.Substring(0, val.Length - 2) : val;
                }
            }
            else
            {
                foreach (var pair in Encoding.UTF8.GetString(body).Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    string k = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                    form[k] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
                }
            }
            return form;
        }

        private static string PathOf(string pathOrUrl)
        {
            string p = pathOrUrl ?? "";
            if (Uri.TryCreate(p, UriKind.Absolute, out var u) && (u.Scheme == "http" || u.Scheme == "https")) p = u.AbsolutePath;
            p = "/" + p.Trim('/');
            return p.ToLowerInvariant();
        }

        // ---- replies ----
        private static object Ok(object data, string message = "执行成功") => new { status = 0, message, data };
        private static object No(string message) => new { status = 1, message, data = new { } };
        private string Today => Clock().ToString("yyyy-MM-dd");
        private long Now => new DateTimeOffset(Clock()).ToUnixTimeSeconds();
        private static int I(Dictionary<string, string> f, string k) => f.TryGetValue(k, out var v) && int.TryParse(v, out var n) ? n : 0;
        private static string S(Dictionary<string, string> f, string k) => f.TryGetValue(k, out var v) ? v ?? "" : "";
        private static int B(bool b) => b ? 1 : 0;
        private string NewId(string prefix) => prefix + (_nextId++);

        private User NewUser(string uid)
        {
            if (string.IsNullOrEmpty(uid)) { while (_users.ContainsKey(_nextUid.ToString())) _nextUid++; uid = (_nextUid++).ToString(); }
            var u = new User { Uid = uid, Nickname = "游客" + uid, Avatar = Url + "/img/head.png", Cash = NewUserCash, InviteStage = InviteStartStage, Level = Math.Clamp(NewUserLevel, 1, 11),
                OneCash = NewUserOneCash, InviteNums = NewUserInvites, InvitesWatched = NewUserInvitesWatched };
            _users[uid] = u;
            return u;
        }

        /// <summary>The user of a request; an unknown uid (e.g. after a server restart) is made anew.</summary>
        private User UserOf(Dictionary<string, string> f)
        {
            string uid = S(f, "uid");
            if (string.IsNullOrEmpty(uid)) return null;
            var u = _users.TryGetValue(uid, out var x) ? x : NewUser(uid);
            if (u.Day != Today)
            {
                u.Day = Today;
                u.PropToday = u.RedToday = u.LotDone = u.Videos = u.LevelsToday = 0;
                u.LotFree = LotDaily;
                u.Online = new int[OnlineMinutes.Length];
                u.TasksClaimed.RemoveWhere(t => !t.StartsWith("n"));
            }
            if (u.Online.Length != OnlineMinutes.Length) u.Online = new int[OnlineMinutes.Length];
            return u;
        }

        private object Handle(string path, Dictionary<string, string> f)
        {
            if (_refuse.TryGetValue(path, out var msg)) return No(msg);
            switch (path)
            {
                case "/version":
                    return Ok(new
                    {
                        update = Update == 2 ? 2 : 1, force = ForceUpdate ? 2 : 1, url = Url + "/files/game.apk",
                        content = UpdateContent, version = Update == 2 ? UpdateVersion : S(f, "version"),
                        h5Url = Url + "/page/official", isCheck = B(InCheck)
                    });
                case "/conf/check":
                    return Ok(ConfVersion == "4" ? new { ver = ConfVersion } : new { ver = ConfVersion, info = ConfigUrls() });
                case "/conf/list":
                    return Ok(ConfigUrls());
                case "/ad/networks":
                    return Ok(AdNetworks.Select(a => new { advertiser = a }).ToList());
                case "/login":
                    return Login(f);
            }
            var u = UserOf(f);
            if (u == null) return No("请先登录");
            return path switch
            {
                "/user/info" => Ok(Info(u)),
                "/sign/index" => Ok(new { data = SignIndex(u) }),
                "/sign" => Sign(u),
                "/sign/double" => SignDouble(u, S(f, "rid")),
                "/level/integral" => Ok(new { level = I(f, "level"), integral = LevelIntegral(I(f, "level")) }),
                "/level/rnd" => RndCheck(u, I(f, "level")),
                "/level/rnd/recv" => RndRecv(u),
                "/redenvelope/game" => GameRed(u, S(f, "rp_id")),
                "/prop" => Prop(u, S(f, "op"), I(f, "type")),
                "/level/mission" => Ok(new { video = B(I(f, "level") > 1) }),
                "/level/reward" => LevelReward(u, I(f, "level"), S(f, "video") == "1"),
                "/stage/rewards" => Ok(new { reward_data = StageRewards(u) }),
                "/stage/reward/recv" => StageRecv(u, I(f, "level")),
                "/lottery/index" => Ok(LotIndex(u)),
                "/lottery" => Lottery(u),
                "/online/index" => Ok(OnlineMinutes.Select((m, i) => new { id = i + 1, minute = m, status = u.Online[i] }).ToList()),
                "/online/report" => OnlineReport(u, I(f, "minute")),
                "/online/recv" => OnlineRecv(u, I(f, "minute")),
                "/fudai" => Fudai(u),
                "/dividend/get" => DividendGet(u, S(f, "lb_id")),
                "/dividend/find" => Ok(u.Dividends.Where(d => !d.Paid).Select(d => (object)new { lb_id = d.Id, deadline = d.Deadline.ToString(), integral = d.Integral }).FirstOrDefault() ?? new { }),
                "/task/index" => Ok(TaskIndex(u)),
                "/task/recv" => TaskRecv(u, S(f, "type")),
                "/cash/index" => Ok(new { integral = u.Cash, coupon = 0, newbie_cash = B(u.NewbieCashUsed), cash_config = CashTiers.Select(t => new { gid = t.Gid, text = t.Text, isNew = B(t.New), integral = t.Integral, coupon = 0 }).ToList() }),
                "/cash/request" => CashRequest(u, I(f, "gid")),
                "/cash/records" => Ok(Page(Enumerable.Reverse(u.Records), I(f, "page")).Select(r => new { account = r.Account, amount = r.Amount, created_at = r.CreatedAt, status = r.Status, remark = r.Remark }).ToList()),
                "/bind/wx" => BindWx(u, f),
                "/bind/alipay" => string.IsNullOrEmpty(S(f, "ali_account")) || string.IsNullOrEmpty(S(f, "ali_nickname")) ? No("请输入姓名和支付宝账号") : BindAli(u, S(f, "ali_account"), S(f, "ali_nickname")),
                "/bind/bx" => string.IsNullOrEmpty(S(f, "bx_id")) ? No("绑定失败") : Set(() => u.BxId = S(f, "bx_id"), new { bx_id = S(f, "bx_id") }),
                "/invite/index" => Ok(InviteIndex(u)),
                "/invite/stage" => Ok(new { stage = u.InviteStage, stageEarning = u.StageEarning }),
                "/invite/list" => Ok(Page(Recruits(u, I(f, "type")), I(f, "page")).ToList()),
                "/invite/earnings" => Ok(Page(EarnDays(), I(f, "page")).Select((d, i) => new { title = "徒弟徒孙贡献", d = d.Replace('-', '.'), amount = 3600 - 200 * i }).ToList()),
                "/invite/detail" => Ok(Page(Recruits(u, 1).Take(4).Concat(Recruits(u, 2).Take(2)), I(f, "page")).Select(r => new { phone = r.phone, avatar = r.avatar, wx_nickname = r.wx_nickname, amount = 200, level = r.level }).ToList()),
                "/invite/upgrade" => u.InviteStage > 10 ? Set(() => u.IsChannel = true, new { isChannel = 1 }, "已发出申请，请等待审批") : No("完成第十阶段后才能升级为渠道"),
                "/bonus/index" => Ok(Bonus(u)),
                "/onecash/index" => Ok(OneCashIndex(u)),
                "/onecash/book" => u.OneCash != 0 ? No("您已预约") : Set(() => { u.OneCash = 1; u.OneCashBookDay = Today; }, new { status = 1 }, "预约成功"),
                "/onecash/cash" => OneCashCash(u),
                "/newer" => u.NewerTaken ? No("新人红包已领取") : Set(() => { u.NewerTaken = true; u.Cash += NewerBonus; }, new { integral = NewerBonus }),
                "/redenvelope/recv" => Set(() => u.Cash += 3000, new { type = 1, reward = 3000 }),
                "/ad/video" => AdVideo(u),
                _ => null,
            };
        }

        private static object Set(Action change, object data, string message = "执行成功") { change(); return Ok(data, message); }
        private List<string> ConfigUrls() => ConfigNames.Select(n => Url + "/conf/file/" + n + ".json").ToList();
        private static IEnumerable<T> Page<T>(IEnumerable<T> all, int page) => all.Skip((Math.Max(page, 1) - 1) * 10).Take(10);

        // ---- login and user info ----
        private object Login(Dictionary<string, string> f)
        {
            string uid = S(f, "uid"), openid = S(f, "wx_openid");
            User u;
            if (!string.IsNullOrEmpty(uid)) u = UserOf(f);
            else if (!string.IsNullOrEmpty(openid) && S(f, "guest") != "1")
            {
                u = _users.Values.FirstOrDefault(x => x.WxOpenId == openid) ?? NewUser(null);
                BindWx(u, f);
            }
            else u = NewUser(null);
            if (!string.IsNullOrEmpty(S(f, "imei"))) u.Imei = S(f, "imei");
            return Ok(new { uid = u.Uid }, "登录成功");
        }

        private object Info(User u)
        {
            var fh = u.Dividends.FirstOrDefault(d => !d.Paid);
            return new
            {
                uid = u.Uid, show_id = u.Uid, nickname = u.Nickname, avatar = u.Avatar,
                wx_openid = u.WxOpenId, wx_unionid = u.WxUnionId, ali_account = u.AliAccount, ali_nickname = u.AliNick,
                bx_id = u.BxId, bx_update_url = Url + "/page/official", phone = u.Phone,
                level = u.Level, integral = u.Cash,
                props = new { ver = u.Props[0], hor = u.Props[1], bomb = u.Props[2], colorBomb = u.Props[3] },
                prop_today = u.PropToday, prop_max = PropDailyMax,
                red_left = Math.Max(0, RedDailyMax - u.RedToday), full_screen_prob = 30,
                today_fh = "0.52", invite_url = Url + "/page/invite?uid=" + u.Uid,
                today_sign = B(u.LastSign == Today), newer = B(u.NewerTaken),
                cash_msg = "满100元可提现", video_left = Math.Max(0, VideoDailyMax - u.Videos),
                lb_id = fh?.Id ?? "", deadline = fh?.Deadline.ToString() ?? "", fh_earn = fh?.Integral ?? 0,
                cashGift = new { cashGiftCount = Math.Round(u.Cash / 10000.0, 2) }
            };
        }

        // ---- sign-in ----
        private void SignNormalise(User u)
        {
            string yesterday = Clock().AddDays(-1).ToString("yyyy-MM-dd");
            if (u.LastSign != Today && (u.LastSign != yesterday || u.SignDays >= 7)) u.SignDays = 0;
        }

        private object SignIndex(User u)
        {
            SignNormalise(u);
            return new { today = B(u.LastSign == Today), has = u.SignDays, configs = SignAmounts.Select((a, i) => new { day = i + 1, integral = a }).ToList() };
        }

        private object Sign(User u)
        {
            SignNormalise(u);
            if (u.LastSign == Today) return No("今日已签到");
            int amount = SignAmounts[u.SignDays];
            u.SignDays++; u.LastSign = Today; u.SignRid = NewId("s"); u.SignDoubled = false; u.Cash += amount;
            return Ok(new { integral = amount, rid = u.SignRid, day = u.SignDays }, "签到成功");
        }

        private object SignDouble(User u, string rid)
        {
            if (u.LastSign != Today || rid != u.SignRid) return No("签到记录不存在");
            if (u.SignDoubled) return No("已领取过翻倍奖励");
            int amount = SignAmounts[u.SignDays - 1];
            u.SignDoubled = true; u.Cash += amount;
            return Ok(new { integral = amount });
        }

        // ---- levels and board envelopes ----
        private static int LevelIntegral(int level) => level >= 1 && level <= 10 ? (level == 1 ? 3000 : 1000 + level * 100) : 0;

        private object RndCheck(User u, int level)
        {
            u.LastRndLevel = level;
            bool rec = u.RndReceived.ContainsKey(level);
            return Ok(new { level, received = B(rec), integral = rec ? 0 : 500 + level * 50 });
        }

        private object RndRecv(User u)
        {
            int level = u.LastRndLevel;
            if (level <= 0 || u.RndReceived.ContainsKey(level)) return No("红包已领取");
            u.RndReceived[level] = true;
            u.Cash += 500 + level * 50;
            return Ok(new { integral = 500 + level * 50 });
        }

        private object GameRed(User u, string rpId)
        {
            if (string.IsNullOrEmpty(rpId))
            {
                if (u.RedToday >= RedDailyMax) return No("今日红包已领完");
                u.RedToday++;
                int amount = 800;
                string id = NewId("rp");
                u.GameReds[id] = amount; u.Cash += amount;
                return Ok(new { integral = amount, rp_id = id });
            }
            if (!u.GameReds.TryGetValue(rpId, out var a)) return No("翻倍奖励已领取");
            u.GameReds.Remove(rpId); u.Cash += a;
            return Ok(new { integral = a });
        }

        private object Prop(User u, string op, int type)
        {
            if (type < 1 || type > 4) return No("道具类型错误");
            if (op == "inc")
            {
                if (u.PropToday >= PropDailyMax) return No("今日获取道具次数已达上限");
                u.PropToday++; u.Props[type - 1]++;
            }
            else if (op == "dec")
            {
                if (u.Props[type - 1] <= 0) return No("道具数量不足");
                u.Props[type - 1]--;
            }
            else return No("操作错误");
            return Ok(new { type, count = u.Props[type - 1], prop_today = u.PropToday, prop_max = PropDailyMax });
        }

        private object LevelReward(User u, int level, bool video)
        {
            int integral = 0;
            if (level == u.Level && u.Level <= 10)
            {
                u.Level++; u.LevelsToday++;
                if (video) { integral = LevelIntegral(level); u.Cash += integral; }
            }
            return Ok(new { integral, level = u.Level });
        }

        // ---- stage map envelopes: level -> (type 1 cash / 2 prop / 3 pieces, needs a video) ----
        private static readonly Dictionary<int, (int type, bool video)> StageEnvelopes = new Dictionary<int, (int, bool)>
        { [2] = (1, false), [3] = (2, true), [5] = (3, false), [7] = (1, true), [9] = (2, false) };

        private object StageRewards(User u) =>
            StageEnvelopes.Select(kv => new { game_level = kv.Key, video = B(kv.Value.video), type = kv.Value.type, received = B(u.StageClaimed.Contains(kv.Key)) }).ToList();

        private object StageRecv(User u, int level)
        {
            if (!StageEnvelopes.TryGetValue(level, out var e)) return No("本关没有红包");
            if (level >= u.Level) return No("关卡未通过");
            if (!u.StageClaimed.Add(level)) return No("奖励已领取");
            switch (e.type)
            {
                case 1: u.Cash += 1000; return Ok(new { type = 1, integral = 1000 });
                case 2: u.Props[1]++; return Ok(new { type = 2, props_info = new { hor = 1, integral = 0 } });
                default: u.Pieces++; return Ok(new { type = 3, integral = 0, user_pieces = u.Pieces, image = Url + "/img/piece.png" });
            }
        }

        // ---- lottery: pid 1 prop, 4 dividend god, 5 cash; 2, 3, 6 nothing ----
        private static readonly string[] LotTitles = { "道具", "谢谢参与", "再接再厉", "分红财神", "现金红包", "谢谢参与" };
        private static readonly int[] LotCycle = { 1, 5, 4, 1, 5, 1 };

        private object LotIndex(User u) => new
        {
            complete_nums = u.LotDone, free_nums = u.LotFree, day_nums = LotDaily,
            lottery_info = LotTitles.Select((t, i) => new { pid = i + 1, icon = Url + "/img/lot" + (i + 1) + ".png", title = t }).ToList()
        };

        private object Lottery(User u)
        {
            if (u.LotFree <= 0) return No("抽奖次数不够了");
            int pid = LotCycle[u.LotDone % LotCycle.Length];
            u.LotFree--; u.LotDone++;
            switch (pid)
            {
                case 1:
                    int k = u.LotDone % 4; u.Props[k]++;
                    return Ok(new { pid, props_info = new Dictionary<string, int> { [new[] { "ver", "hor", "bomb", "color" }[k]] = 1 } });
                case 4:
                    var d = NewDividend(u);
                    return Ok(new { pid, lb_id = d.Id, deadline = d.Deadline.ToString(), integral = d.Integral });
                case 5: u.Cash += 1000; return Ok(new { pid, integral = 1000 });
                default: return Ok(new { pid });
            }
        }

        private Dividend NewDividend(User u)
        {
            var d = new Dividend { Id = NewId("lb"), Deadline = Now + DividendSeconds, Integral = 3000 };
            u.Dividends.Add(d); u.Gods[0]++;
            return d;
        }

        // ---- online-time tiers: tier 1 props, 2 cash, 3 timed dividend, 4 lucky bag, 5 props ----
        private object OnlineReport(User u, int minute)
        {
            int i = Array.IndexOf(OnlineMinutes, minute);
            if (i < 0) return No("没有这个时长奖励");
            if (u.Online[i] == 0) u.Online[i] = 1;
            return Ok(new { minute, status = u.Online[i] });
        }

        private object OnlineRecv(User u, int minute)
        {
            int i = Array.IndexOf(OnlineMinutes, minute);
            if (i < 0) return No("没有这个时长奖励");
            if (u.Online[i] == 2) return No("奖励已领取");
            u.Online[i] = 2;
            switch (i % 5)
            {
                case 0: u.Props[0]++; return Ok(new { type = 1, props_info = new { ver = 1 } });
                case 1: u.Cash += 500; return Ok(new { type = 5, integral = 500 });
                case 2: var d = NewDividend(u); return Ok(new { type = 3, lb_id = d.Id, deadline = d.Deadline.ToString(), integral = d.Integral });
                case 3: return Ok(new { type = 4 });
                default: u.Props[2] += 2; return Ok(new { type = 2, props_info = new { bomb = 2 } });
            }
        }

        // ---- lucky bag: ids 1 timed dividend, 2 lucky, 3 surprise, 4 wen, 5 wu, 6 cash (its amount listed, won or not) ----
        private static readonly string[] GodNames = { "10分钟限时分红财神", "幸运财神", "惊喜财神", "文财神", "武财神", "现金券" };
        private static readonly int[] FdCycle = { 6, 1, 2, 6, 3, 4, 5 };

        private object Fudai(User u)
        {
            int chosen = FdCycle[u.FdCount++ % FdCycle.Length];
            Dividend d = null;
            if (chosen == 1) d = NewDividend(u); else u.Gods[chosen - 1]++;
            if (chosen == 6) u.Cash += 2000;
            var items = new List<object>();
            for (int id = 1; id <= 6; id++)
            {
                if (id == 1 && d != null) items.Add(new { id, status = 1, name = GodNames[0], lb_id = d.Id, deadline = d.Deadline.ToString(), integral = d.Integral });
                else if (id == 6) items.Add(new { id, status = B(chosen == 6), name = GodNames[5], integral = 2000 });
                else items.Add(new { id, status = B(chosen == id), name = GodNames[id - 1] });
            }
            return Ok(items);
        }

        private object DividendGet(User u, string id)
        {
            var d = u.Dividends.FirstOrDefault(x => x.Id == id);
            if (d == null) return No("分红不存在");
            if (d.Paid) return No("分红已领取");
            d.Paid = true; u.Cash += d.Integral;
            return Ok(new { integral = d.Integral });
        }

        // ---- reward centre ----
        private IEnumerable<(string type, string title, int need, int num, bool newbie)> Tasks(User u)
        {
            yield return ("1", "每日签到", 1, B(u.LastSign == Today), false);
            yield return ("2", "观看视频3次", 3, u.Videos, false);
            yield return ("3", "通过3关", 3, u.LevelsToday, false);
            yield return ("4", "抽奖1次", 1, u.LotDone, false);
            yield return ("n1", "通过第5关", 5, u.Level - 1, true);
            yield return ("n2", "完成一次提现", 1, u.Records.Count, true);
        }

        private object TaskModel((string type, string title, int need, int num, bool newbie) t, User u) => new
        {
            id = t.type, type = t.type, title = t.title, need = t.need, num = Math.Min(t.num, t.need),
            completed = u.TasksClaimed.Contains(t.type) ? 2 : t.num >= t.need ? 1 : 0, pid = 1, pieces = 1
        };

        private object TaskIndex(User u)
        {
            var all = Tasks(u).ToList();
            var today = all.Where(t => !t.newbie).Select(t => TaskModel(t, u)).ToList();
            var newbie = all.Where(t => t.newbie).ToList();
            if (newbie.All(t => u.TasksClaimed.Contains(t.type)))
                return new { today_sign = B(u.LastSign == Today), today = new { today_task = today } };
            return new { today_sign = B(u.LastSign == Today), today = new { today_task = today }, newbie = new { newbie_task = newbie.Select(t => TaskModel(t, u)).ToList() } };
        }

        private object TaskRecv(User u, string type)
        {
            var t = Tasks(u).FirstOrDefault(x => x.type == type);
            if (t.type == null) return No("任务不存在");
            if (u.TasksClaimed.Contains(type)) return No("奖励已领取");
            if (t.num < t.need) return No("任务未完成");
            u.TasksClaimed.Add(type); u.Pieces++;
            return Ok(new { pid = 1, user_pieces = u.Pieces });
        }

        // ---- cash withdrawal ----
        private static readonly (int Gid, string Text, bool New, int Integral)[] CashTiers =
        { (1, "0.3元", true, 3000), (2, "0.5元", false, 5000), (3, "1元", false, 10000), (4, "5元", false, 50000), (5, "20元", false, 200000), (6, "100元", false, 1000000) };

        private object CashRequest(User u, int gid)
        {
            var tier = CashTiers.FirstOrDefault(t => t.Gid == gid);
            if (tier.Gid == 0) return No("提现档位不存在");
            if (tier.New && u.NewbieCashUsed) return No("新人专享档位只能提现一次");
            if (tier.Integral > u.Cash) return No("您的积分不足");
            string account = !string.IsNullOrEmpty(u.WxOpenId) ? "微信" : !string.IsNullOrEmpty(u.AliAccount) ? "支付宝 " + u.AliAccount : null;
            if (account == null) return No("请先绑定微信或支付宝");
            u.Cash -= tier.Integral;
            if (tier.New) u.NewbieCashUsed = true;
            // A withdrawal here only deducts the tier's integral and stores a record with the
            // default Status of 1. No code path pays it out or changes that status later.
            u.Records.Add(new CashRecord { Account = account, Amount = tier.Integral / 10000.0, CreatedAt = Clock().ToString("yyyy-MM-dd HH:mm:ss") });
            return Ok(new { integral = u.Cash, gid }, "提现申请已提交，请等待审核");
        }

        private object BindWx(User u, Dictionary<string, string> f)
        {
            string openid = S(f, "wx_openid");
            if (string.IsNullOrEmpty(openid)) return No("微信授权失败");
            if (_users.Values.Any(x => x != u && x.WxOpenId == openid)) return No("该微信已绑定其他账号");
            u.WxOpenId = openid; u.WxUnionId = S(f, "wx_unionid");
            if (!string.IsNullOrEmpty(S(f, "wx_nickname"))) u.Nickname = S(f, "wx_nickname");
            if (!string.IsNullOrEmpty(S(f, "avatar"))) u.Avatar = S(f, "avatar");
            return Ok(new { uid = u.Uid }, "绑定成功");
        }

        private object BindAli(User u, string account, string nick) { u.AliAccount = account; u.AliNick = nick; return Ok(new { ali_account = account }, "绑定成功"); }

        // ---- invite and referral ----
        /// <summary>The invite stage (1..12) new players start at, and whether they have a teacher.</summary>
        public int InviteStartStage = 1;
        public bool InviteTeacher = true;

        private class Recruit { public string id, wx_nickname, avatar, login_at, stage, phone; public long created_at; public int level; }

        private List<Recruit> Recruits(User u, int type)
        {
            // Invitees are generated on every call rather than stored: 12 for type 1, 5 for type 2
            // and none for any other type. Their ids, names, dates, stage and phone are all
            // derived from the index, so i = 4 gives login_at "0" and a phone number. No request
            // adds real invitees to these lists.
            int n = type == 1 ? 12 : type == 2 ? 5 : 0;
            long now = Now;
            return Enumerable.Range(1, n).Select(i => new Recruit
            {
                id = u.Uid + "-" + type + "-" + i, wx_nickname = (type == 1 ? "徒弟" : "徒孙") + i, avatar = Url + "/img/head" + i + ".png",
                created_at = now - i * 86400, login_at = (i % 4 == 0 ? 0 : now - i * 3000).ToString(), stage = (i % 3).ToString(),
                phone = i % 2 == 0 ? "1380013" + (1000 + i) : "", level = type
            }).ToList();
        }

        private List<string> EarnDays() => Enumerable.Range(0, 14).Select(i => Clock().AddDays(-i).ToString("yyyy-MM-dd")).ToList();

        /// <summary>
        /// Apart from stage, stageEarning and the channel fields, every count and earning here is a
        /// constant. They are not derived from Recruits or from any stored data.
        /// </summary>
        private object InviteIndex(User u) => new
        {
            m1Count = 12, m2Count = 5, todayCount = 3600, todayM1Count = 2400, todayM2Count = 1200, yesterdayCount = 3000,
            stage = u.InviteStage, stageEarning = u.StageEarning,
            stageAllContent = "当前阶段累计收益，满足阶段目标后自动转入钱包。", stageContent = "邀请更多好友可以更快解锁下一阶段。",
            channelRevenueToday = 0, channelRevenue = u.IsChannel ? 50000 : 0, isChannel = B(u.IsChannel),
            teacher = InviteTeacher ? new { nickname = "师傅", avatar = Url + "/img/teacher.png", todayCount = 800 } : null
        };

        /// <summary>
        /// today_dividends and today_reward are fixed values. reward_total adds 1000 for each paid
        /// dividend, whatever that dividend's Integral was; with two paid dividends it is 520 +
        /// 2000 = 2520.
        /// </summary>
        private object Bonus(User u) => new
        {
            today_dividends = "1234.56", merge_gw = u.Gods.Skip(1).Take(4).Sum() > 0 ? "财神" : "",
            today_reward = 520.0, reward_total = 520.0 + 1000 * u.Dividends.Count(d => d.Paid),
            schedule = Math.Min(100, u.Level * 5),
            five_godwealth = new { lucky_gw = u.Gods[1].ToString(), surprise_gw = u.Gods[2].ToString(), wen_gw = u.Gods[3].ToString(), wu_gw = u.Gods[4].ToString(), jun_gw = "0" }
        };

        // ---- one-yuan cash: 0 not booked, 1 booked, 2 waiting for the invite task, 3 can cash, 4 cashed ----
        private object OneCashIndex(User u)
        {
            if (u.OneCash == 1 && string.CompareOrdinal(u.OneCashBookDay, Today) < 0) u.OneCash = 2;
            // InviteNums and InvitesWatched are set only from the NewUserInvites and
            // NewUserInvitesWatched knobs when a user is created, and no request raises them. A
            // booked user therefore reaches status 3 only if both knobs were at least 1 when that
            // user was made.
            if (u.OneCash == 2 && u.InviteNums >= 1 && u.InvitesWatched >= 1) u.OneCash = 3;
            return new { status = u.OneCash, invite_nums = u.InviteNums, ads_nums = u.InvitesWatched };
        }

        private object OneCashCash(User u)
        {
            OneCashIndex(u);
            if (u.OneCash == 4) return No("您已提现");
            if (u.OneCash != 3) return No("未达到提现条件");
            u.OneCash = 4;
            u.Records.Add(new CashRecord { Account = "微信", Amount = 1, CreatedAt = Clock().ToString("yyyy-MM-dd HH:mm:ss") });
            return Ok(new { status = 4 }, "已申请提现");
        }

        private object AdVideo(User u)
        {
            u.Videos++;
            int left = Math.Max(0, VideoDailyMax - u.Videos);
            return Ok(new { leftTimes = left, text = left > 0 ? "" : "今日视频次数已用完，明天再来吧" });
        }
    }
}
