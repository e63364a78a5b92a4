// Stand-in for the game server: the command line that starts GameServer on 127.0.0.1 and runs it
// until Ctrl+C. Flags set the same knobs a test sets on GameServer.
using System;
using System.Linq;
using System.Threading;

namespace GameServerStandIn
{
    /// <summary>
    /// Parses the flags into settings on a GameServer, starts it on the chosen port, then blocks
    /// until Ctrl+C or process exit and stops it. The port comes from --port, else
    /// GAME_SERVER_PORT, else 8080. A bad or unknown flag prints its message and the usage and
    /// returns 2, while help returns 0. Flags apply in order, so --force also sets update 2 unless
    /// a later --update overrides it, and --one-cash pads missing counts with 0.
    /// </summary>
    public static class Program
    {
        const string Usage = @"Stand-in game server on 127.0.0.1.
  --port N              port (default: env GAME_SERVER_PORT, else 8080; 0 = a free one)
  --update 1|2          version check: 1 no update (default), 2 offer an update
  --force               the offered update is forced
  --update-version V    version of the offered update
  --in-check            version check answers isCheck=1 (store review)
  --conf-version V      config version (default 4; another one makes the game download the configs)
  --assets DIR          folder served under /files/ and /conf/file/ (default: Assets/ of the repo)
  --invite-stage N      invite stage (1..12) of new players (default 1)
  --no-teacher          players have no teacher (mentor) in the invite overview
  --refuse PATH[=MSG]   refuse PATH (e.g. /sign) with status 1 and MSG; repeatable
  --delay PATH=MS       answer PATH after MS milliseconds; repeatable
  --ads a,b,c           ad networks in order (toutiao, tengxun, kuaishou, signmob, Mintegral)
  --prop-max N          daily prop grants (default 10)
  --online M1,M2,..     online reward tiers in minutes (at most 5; default 5,10,15,20,30)
  --dividend-seconds N  length of a timed dividend (default 600)
  --new-user-cash N     cash of a new user in 1/10000 yuan (default 0)
  --level N             level of a new user (1..11, default 1)
  --one-cash S[,N,V]    one-yuan cash of a new user: state S (2 booked on an earlier day, waiting
                        for the invite task; 3 can cash; 4 cashed), N invitees and V of them who
                        have watched their 10 videos (default 0,0; state 2 turns to 3 at V >= 1)";

        public static int Main(string[] args)
        {
            var s = new GameServer();
            int port = int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out var ep) ? ep : 8080;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string a = args[i];
                    string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException("missing value after " + a);
                    switch (a)
                    {
                        case "--port": port = int.Parse(Next()); break;
                        case "--update": s.Update = int.Parse(Next()); break;
                        case "--force": s.ForceUpdate = true; if (s.Update != 2) s.Update = 2; break;
                        case "--update-version": s.UpdateVersion = Next(); break;
                        case "--in-check": s.InCheck = true; break;
                        case "--conf-version": s.ConfVersion = Next(); break;
                        case "--assets": s.AssetsDir = System.IO.Path.GetFullPath(Next()); break;
                        case "--invite-stage": s.InviteStartStage = int.Parse(Next()); break;
                        case "--no-teacher": s.InviteTeacher = false; break;
                        case "--refuse": { var v = Next().Split('=', 2); s.Refuse(v[0], v.Length > 1 ? v[1] : "请求被拒绝"); break; }
                        case "--delay": { var v = Next().Split('=', 2); s.Delay(v[0], int.Parse(v[1])); break; }
                        case "--ads": s.AdNetworks = Next().Split(',', StringSplitOptions.RemoveEmptyEntries); break;
                        case "--prop-max": s.PropDailyMax = int.Parse(Next()); break;
                        case "--online": s.OnlineMinutes = Next().Split(',').Select(int.Parse).Take(5).ToArray(); break;
                        case "--dividend-seconds": s.DividendSeconds = int.Parse(Next()); break;
                        case "--new-user-cash": s.NewUserCash = int.Parse(Next()); break;
                        case "--level": s.NewUserLevel = int.Parse(Next()); break;
                        case "--one-cash": { var v = Next().Split(',').Select(int.Parse).Concat(new[] { 0, 0 }).ToArray(); s.NewUserOneCash = v[0]; s.NewUserInvites = v[1]; s.NewUserInvitesWatched = v[2]; break; }
                        case "-h": case "--help": Console.WriteLine(Usage); return 0;
                        default: throw new ArgumentException("unknown flag " + a);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(Usage);
                return 2;
            }

            s.Start(port);
            Console.WriteLine("game server stand-in listening on " + s.Url + " (assets: " + s.AssetsDir + ")");
            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (_, _) => done.Set();
            done.Wait();
            s.Stop();
            return 0;
        }
    }
}
