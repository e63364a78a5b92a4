// Winning and losing a level, the board and random red envelopes, the menu.
// Levels come from a stage file served as a new config version; cells are tapped by clicks.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class LevelEndTests
    {
        // A 6x6 level of colour blocks, ct giving each cell's colour (1 hong, 2 zi, 3 huang, 4 lan).
        static string Level(string targets, int steps, Func<int, int, int> ct) =>
            "{" + targets + ",\"num\":" + steps + ",\"grid\":0,\"blk\":[" + string.Join(",",
                from x in Enumerable.Range(0, 6) from y in Enumerable.Range(0, 6)
                select $"{{\"X\":{x},\"Y\":{y},\"BT\":6,\"CT\":{ct(x, y)}}}") + "]}";

        // No two neighbours alike, except a red pair at (2,2)-(3,2) and a zi pair at (0,0)-(0,1).
        static int Pairs(int x, int y) => (x, y) is (2, 2) or (3, 2) ? 1 : (x, y) == (0, 1) ? 2 : 2 + (x + y) % 3;
        // Horizontal pairs of zi, huang and lan in every row.
        static int Dominoes(int x, int y) => 2 + (x / 2 + y) % 3;

        /// <summary>
        /// The levels are joined into one JSON array, served in order as level 1, 2, 3 and so on.
        /// </summary>
        static World Start(params string[] levels) => World.WithStage("[" + string.Join(",", levels) + "]");

        /// <summary>
        /// Only cloned block prefabs count, keyed by their model coordinates; ToDictionary throws
        /// if two blocks ever claim the same cell.
        /// </summary>
        static Dictionary<(int, int), Block> Cells(World w) =>
            w.Host.Find("MainUI/_traParent").GetComponentsInChildren<Block>().Where(b => b.name == "_pref(Clone)")
                .ToDictionary(b => (b._model.X, b._model.Y));

        /// <summary>
        /// A cell is clicked by its sibling index under _traParent. The 1.5-second wait lets the
        /// clear and fall settle before the next Cells call.
        /// </summary>
        static void Tap(World w, int x, int y)
        {
            w.Click("MainUI/_traParent/#" + Cells(w)[(x, y)].transform.GetSiblingIndex());
            w.Wait(1.5f);
        }

        /// <summary>Taps a colour group lying wholly in columns from minX on; false if there is none.</summary>
        static bool TapGroup(World w, int minX = 0)
        {
            // Each start cell is grown by flood fill over same-colour neighbours: the group list
            // grows while it is scanned, so index i walks every member. The first group of two or
            // more that lies wholly at or past minX is tapped.
            var cells = Cells(w);
            foreach (var start in cells.Keys.Where(k => k.Item1 >= minX))
            {
                var group = new List<(int, int)> { start };
                for (int i = 0; i < group.Count; i++)
                    foreach (var (dx, dy) in new[] { (0, 1), (0, -1), (1, 0), (-1, 0) })
                    {
                        var n = (group[i].Item1 + dx, group[i].Item2 + dy);
                        if (cells.TryGetValue(n, out var b) && !group.Contains(n) && b._model.BT == BlockType.Color
                            && cells[start]._model.BT == BlockType.Color && b._model.CT == cells[start]._model.CT) group.Add(n);
                    }
                if (group.Count >= 2 && group.All(k => k.Item1 >= minX)) { Tap(w, start.Item1, start.Item2); return true; }
            }
            return false;
        }

        static int ServerCash(World w) => w.Server.Users.Single().Cash;

        [Fact]
        public void WinningPaysTheMissionOpensTheLuckyBagOnAMilestoneAndPlaysTheNextLevel()
        {
            // Each level's target is two red cells, so tapping the red pair at (2,2) wins at once;
            // the levels differ only in their step counts (3, 1 and 9).
            using var w = Start(Level("\"r\":2", 3, Pairs), Level("\"r\":2", 1, Pairs), Level("\"r\":2", 9, Pairs));
            Tap(w, 2, 2);
            Assert.True(w.On("MainUI/_congrPnl"));
            w.Wait(8);
            // The two leftover steps became specials and fired; the mission reward of level 1 needs no video.
            Assert.Equal("0步", w.Text("MainUI/_txtTargetNumber"));
            Assert.True(int.Parse(w.Text("MainUI/_txtScore")) > 20);     // the pair scored 20; the specials cleared more
            Assert.DoesNotContain(Cells(w).Values, b => b._model.BT != BlockType.Color);
            Assert.Equal("￥ 0.3元", w.Text("RewardUI/_objMissionReward/_txtChange"));
            w.Click("RewardUI/_objMissionReward/_btnReceiveMissonReward");
            w.Wait(1);
            Assert.Equal(0, AdStandIn.ViewsShown);
            Assert.Equal("0.3元", w.Text("RedEpGetUI/_txtAmount"));
            Assert.Equal(3000, ServerCash(w));
            // Level 1 is a milestone: the lucky bag opens first and the next level waits for it.
            w.Click("RedEpGetUI/_btnClose_Base");
            w.Wait(1);
            Assert.False(w.On("MainUI/_fdPnl/_btnGet"));
            Assert.Equal("1", w.Text("MainUI/_txtStage"));
            w.Click("MainUI/_fdPnl/_btnGiveup");
            w.Wait(1);
            Assert.Equal("2", w.Text("MainUI/_txtStage"));

            // Level 2: the last step clears the last target, which wins rather than loses.
            Tap(w, 2, 2);
            Assert.True(w.On("MainUI/_congrPnl"));
            Assert.False(w.On("MainUI/_continuePnl"));
            // Polls for up to ten simulated seconds until the mission reward appears. The two
            // waits then pin its close button to appearing between 2.8 and 3.1 seconds later.
            for (int i = 0; i < 100 && !w.On("RewardUI/_objMissionReward"); i++) w.Wait(0.1f);
            w.Wait(2.8f);
            Assert.False(w.On("RewardUI/_objMissionReward/_btnCloseMr"));
            w.Wait(0.3f);
            Assert.True(w.On("RewardUI/_objMissionReward/_btnCloseMr"));
            // From level 2 the claim goes through a video; no lucky bag before level 3.
            w.Click("RewardUI/_objMissionReward/_btnReceiveMissonReward");
            w.Wait(3);
            Assert.Equal(1, AdStandIn.ViewsCompleted);
            // Server cash is cumulative: 4200 includes level 1's 3000.
            Assert.Equal(4200, ServerCash(w));
            w.Click("RedEpGetUI/_btnClose_Base");
            w.Wait(1);
            Assert.Equal("3", w.Text("MainUI/_txtStage"));
            Assert.Equal("9步", w.Text("MainUI/_txtTargetNumber"));
            Assert.Equal(3, w.Server.Users.Single().Level);
        }

        [Fact]
        public void LosingOffersRestartAndContinueWhichNeedsACompletedAd()
        {
            using var w = Start(Level("\"r\":2", 1, Pairs));
            Tap(w, 0, 0);
            Assert.True(w.On("MainUI/_continuePnl"));
            Assert.False(w.On("MainUI/_congrPnl"));
            w.Click("MainUI/_continuePnl/_btnRestart");
            w.Wait(1);
            Assert.False(w.On("MainUI/_continuePnl"));
            Assert.Equal("1步", w.Text("MainUI/_txtTargetNumber"));
            // A restart rebuilds the original grid, so the zi cell at (0,1) is back.
            Assert.Equal(ColorType.Purple, Cells(w)[(0, 1)]._model.CT);

            Tap(w, 0, 0);
            // A skipped ad leaves the panel open with zero steps; only the completed view closes
            // it and grants the five extra steps.
            AdStandIn.NextView = AdOutcome.Skip;
            w.Click("MainUI/_continuePnl/_btnContinue");
            w.Wait(3);
            Assert.True(w.On("MainUI/_continuePnl"));
            Assert.Equal("0步", w.Text("MainUI/_txtTargetNumber"));
            w.Click("MainUI/_continuePnl/_btnContinue");
            w.Wait(3);
            Assert.False(w.On("MainUI/_continuePnl"));
            Assert.Equal("5步", w.Text("MainUI/_txtTargetNumber"));
            Tap(w, 2, 2);
            Assert.True(w.On("MainUI/_congrPnl"));
        }

        [Fact]
        public void TheBoardEnvelopeFallsWithItsBlockAndIsPaidOnceThenDoubledOnce()
        {
            // Column 0 holds a red pair on top and a zi pair at the bottom; taps keep off it.
            using var w = Start(Level("\"r\":99", 40, (x, y) => x == 0 ? new[] { 1, 1, 3, 4, 2, 2 }[y] : Dominoes(x, y)));
            for (int i = 0; i < 5; i++) Assert.True(TapGroup(w, 2));
            w.Wait(3);
            // Exactly one envelope exists after five taps, and it rides on the block at (0,0).
            var red = w.Host.Find("MainUI/_traParent").GetComponentsInChildren<Transform>().Single(t => t.name == "_prefRedEvlop(Clone)");
            Assert.Same(Cells(w)[(0, 0)].transform, red.parent);
            // Clearing the zi pair at (0,4)-(0,5) drops column 0 by two cells, so the envelope's
            // block moves to (0,2).
            Tap(w, 0, 5);
            Assert.Same(Cells(w)[(0, 2)].transform, red.parent);

            UGUIClick(w, red.gameObject);
            Assert.Equal("0.08元", w.Text("RedEpGetUI/_txtAmount"));
            Assert.Equal(800, ServerCash(w));
            // Once paid, the envelope is deactivated, so it cannot be collected again.
            Assert.False(red.gameObject.activeSelf);
            AdStandIn.NextView = AdOutcome.Skip;
            w.Click("RedEpGetUI/_btnDouble");
            w.Wait(3);
            // The skipped ad leaves cash unchanged; the completed one doubles it to 1600, shows
            // the tip, and closes the envelope screen.
            Assert.Equal(800, ServerCash(w));
            w.Click("RedEpGetUI/_btnDouble");
            w.Wait(3);
            Assert.Equal("获得翻倍奖励", w.Host.CurrentTip());
            Assert.Equal(1600, ServerCash(w));
            Assert.Equal(1600, UserInfoModel.Instance.UserCash);
            Assert.False(w.On("RedEpGetUI"));
        }

        /// <summary>
        /// Builds a click path of sibling indices from just below the canvas down to go. The loop
        /// stops only at the canvas, so go must sit under it.
        /// </summary>
        static void UGUIClick(World w, GameObject go)
        {
            var path = new List<string>();
            for (var t = go.transform; t != w.Host.Canvas.transform; t = t.parent) path.Insert(0, "#" + t.GetSiblingIndex());
            w.Click(string.Join("/", path));
            w.Wait(1);
        }

        [Fact]
        public void TheRandomEnvelopeShowsItsAmountPaysAfterAnAdAndNothingWhenClosed()
        {
            using var w = Start(Level("\"r\":99", 90, Dominoes));
            bool Popped() => w.On("RewardUI/_objRedEvlop");
            // Taps up to 40 groups until the random envelope pops; every tap must find a group,
            // and 90 steps leave room for all of them.
            for (int i = 0; i < 40 && !Popped(); i++) Assert.True(TapGroup(w));
            Assert.Equal("￥ 0.05元", w.Text("RewardUI/_objRedEvlop/_txtRandomMoney"));
            w.Wait(3);
            w.Click("RewardUI/_objRedEvlop/_btnCloseRnd");
            w.Wait(1);
            Assert.Equal(0, ServerCash(w));
            // Ten more taps in the same play bring no second envelope.
            for (int i = 0; i < 10; i++) TapGroup(w);
            Assert.False(Popped());

            // A restart asks the server again; this time the envelope is taken through an ad.
            w.Click("MainUI/_uipad/_btnMenu");
            w.Click("MainUI/_uipad/_menuPnl/_btnRestart");
            w.Wait(1);
            // After the restart the server is asked again, and the envelope pops again.
            for (int i = 0; i < 40 && !Popped(); i++) Assert.True(TapGroup(w));
            w.Click("RewardUI/_objRedEvlop/_btnReceiveRndReward");
            w.Wait(3);
            // The envelope taken through the ad pays, and the client's cash matches the server's.
            Assert.Equal(550, ServerCash(w));
            Assert.Equal(550, UserInfoModel.Instance.UserCash);
            Assert.Equal("0.05元", w.Text("RedEpGetUI/_txtAmount"));
        }

        [Fact]
        public void TheMenuPlacesTheBannerRestartsTheLevelAndExitsToTheStageMap()
        {
            using var w = Start(Level("\"r\":2", 3, Pairs));
            Tap(w, 0, 0);
            Assert.Equal("2步", w.Text("MainUI/_txtTargetNumber"));
            w.Click("MainUI/_uipad/_btnMenu");
            Assert.Contains("banner rect 240,1210,840,1510", AdStandIn.Log);
            Assert.True(AdStandIn.BannerOpen);
            w.Click("MainUI/_uipad/_menuPnl/_btnRestart");
            w.Wait(1);
            Assert.False(AdStandIn.BannerOpen);
            Assert.False(w.On("MainUI/_uipad/_menuPnl"));
            Assert.Equal("3步", w.Text("MainUI/_txtTargetNumber"));
            // A restart from the menu closes the banner and the menu, restores all three steps,
            // and rebuilds the grid.
            Assert.Equal(ColorType.Purple, Cells(w)[(0, 1)]._model.CT);

            w.Click("MainUI/_uipad/_btnMenu");
            w.Click("MainUI/_uipad/_menuPnl/_btnExit");
            w.Wait(1);
            Assert.True(w.On("MainUI/_stagePnl"));
            // Exit leaves the board for the stage map, which shows level 1 because nothing was
            // won.
            Assert.Equal("第1关", w.Text("MainUI/_stagePnl/_txtStage"));
        }
    }
}
