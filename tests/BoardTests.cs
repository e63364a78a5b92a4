// Playing a level, specials, props and the tutorial on MainUI's board.
// Boards of our own are served as the "stage" config (downloaded at start, as a config update).
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tests play on MainUI's board through World: they tap cells by sibling path, wait
    /// simulated seconds, then read step, score and target texts and the sprites of the block
    /// nodes. Coordinates are (x, y) with y counting rows from the top, so row strings index as
    /// rows[y][x].
    /// </summary>
    public class BoardTests
    {
        /// <summary>
        /// Sprites and Letters run in parallel: the sprite at index i is drawn as character i of
        /// Letters, so "bomb" (index 6) reads as '*' and "xz" (index 11) as 'X'. Both must keep the
        /// same order and length, or Board misreads cells.
        /// </summary>
        static readonly string[] Sprites = { "hong", "zi", "huang", "lan", "lv", "jin", "bomb", "hor", "ver", "colorbomb", "rock", "xz" };
        /// <summary>
        /// The first six letters are the colours in CT order: Play derives CT from "RPYBGO", so 'R'
        /// gives 1 and 'O' gives 6.
        /// </summary>
        const string Letters = "RPYBGO*HVC#X";

        /// <summary>Level 1 is the board drawn in rows (letters as in Letters, lower case frozen, '.' a hole).</summary>
        static World Play(string goals, int steps, params string[] rows)
        {
            // The board is taken as square: n rows, each at least n characters long. grid is
            // written as n - 6, so a six-row board sends 0.
            int n = rows.Length;
            // For each cell, BT is 7 for '.', 8 for 'X', 5 for '#', 1 to 4 for '*', 'H', 'V' and
            // 'C', 9 for any lower-case letter and 6 for the other letters. CT is the colour index
            // plus one, and 0 for symbols because IndexOf gives -1. Example: 'r' becomes BT 9, CT
            // 1, and 'H' becomes BT 2, CT 0.
            var blk = from x in Enumerable.Range(0, n) from y in Enumerable.Range(0, n) let c = rows[y][x]
                      let bt = c == '.' ? 7 : c == 'X' ? 8 : c == '#' ? 5 : "*HVC".IndexOf(c) + 1 > 0 ? "*HVC".IndexOf(c) + 1 : char.IsLower(c) ? 9 : 6
                      select $"{{\"X\":{x},\"Y\":{y},\"BT\":{bt},\"CT\":{"RPYBGO".IndexOf(char.ToUpper(c)) + 1}}}";
            // The goals string is spliced in verbatim, so callers pass ready JSON pairs such as
            // "r":30. The stage is a one-element array, the level this board replaces.
            return World.WithStage($"[{{{goals},\"num\":{steps},\"grid\":{n - 6},\"blk\":[{string.Join(",", blk)}]}}]");
        }

        /// <summary>
        /// A cell is found by its Block model's X and Y, not by child order, because blocks move as
        /// they fall. The "tmp" child is skipped. First throws when no block has that position.
        /// </summary>
        static Transform Cell(World w, int x, int y) => w.Host.Find("MainUI/_traParent").transform.Cast<Transform>()
            .First(t => t.name != "tmp" && t.GetComponent<Block>()._model.X == x && t.GetComponent<Block>()._model.Y == y);

        /// <summary>
        /// The click path uses the cell's current sibling index, so it is looked up again on every
        /// tap.
        /// </summary>
        static void Tap(World w, int x, int y) => w.Click("MainUI/_traParent/#" + Cell(w, x, y).GetSiblingIndex());

        /// <summary>What the board shows, rows joined by '/'.</summary>
        static string Board(World w, int n = 6) => string.Join("/", Enumerable.Range(0, n).Select(y => new string(Enumerable.Range(0, n).Select(x =>
        {
            // Board reads only what is drawn. A hidden _img is a hole, shown as '.'.
            var c = Cell(w, x, y);
            var img = c.Find("_img");
            if (!img.gameObject.activeSelf) return '.';
            // An unlisted sprite name gives index -1 and throws, rather than being drawn as some
            // letter.
            char l = Letters[Array.IndexOf(Sprites, img.GetComponent<Image>().sprite.name)];
            // An active freeze overlay lowers the letter, so a frozen horizontal special reads
            // 'h'.
            return c.Find("_imgFreeze").gameObject.activeSelf ? char.ToLower(l) : l;
        }).ToArray())));

        /// <summary>A pattern: '?' stands for any block fallen in from the top.</summary>
        static void AssertBoard(string expected, World w) =>
            Assert.Matches("^" + expected.Replace(".", "\\.").Replace("*", "\\*").Replace("?", "[A-Z]") + "$", Board(w, expected.IndexOf('/')));

        static string Text(World w, string path) => w.Host.Find("MainUI/" + path).GetComponent<Text>().text;
        /// <summary>
        /// The hint animation counts as running when any block's _img has a scale other than one.
        /// </summary>
        static bool Shaking(World w) => w.Host.Find("MainUI/_traParent").transform.Cast<Transform>()
            .Any(t => t.name != "tmp" && t.Find("_img").localScale != Vector3.one);

        /// <summary>
        /// Level 1 starts with 15 steps and a target of 20. Tapping a lone block spends no step and
        /// scores nothing. The 2x2 red clears four blocks, which gives 40 points at ten a block and
        /// takes the target from 20 to 16. The hint only starts after the board has sat idle for a
        /// while.
        /// </summary>
        [Fact]
        public void LevelOneLoneBlockDoesNothingTheRedSquareClearsAndAHintFollows()
        {
            using var w = World.AtMain();
            Assert.Equal("15步", Text(w, "_txtTargetNumber"));
            Assert.Equal("20", Text(w, "_lstTarTxt0"));
            Tap(w, 4, 0);                                   // a lone red
            // The long wait gives any clear or fall time to finish, so the unchanged texts show
            // that nothing happened.
            w.Wait(2.5f);
            Assert.Equal("15步", Text(w, "_txtTargetNumber"));
            Assert.Equal("", Text(w, "_txtScore"));
            Tap(w, 2, 2);                                   // the red 2x2
            w.Wait(1);
            Assert.Equal("14步", Text(w, "_txtTargetNumber"));
            Assert.Equal("40", Text(w, "_txtScore"));
            Assert.Equal("16", Text(w, "_lstTarTxt0"));
            // Columns 2 and 3 of the top two rows refilled from above, so they can hold any
            // colour.
            AssertBoard("YY??RB/BR??BB/RBBBBY/YYBBYB/YRYYRR/RRRRYR", w);
            // Right after the move there is no hint; three idle seconds later one is shaking.
            Assert.False(Shaking(w));
            w.Wait(3);
            Assert.True(Shaking(w));
        }

        [Fact]
        public void GroupsOfFiveSixAndSevenLeaveARocketABombAndAColorBomb()
        {
            // Column 0 holds one yellow over five purples, column 2 six greens, and column 4 six
            // reds plus the red at (5,5), which makes a group of seven.
            using var w = Play("\"r\":30", 20, "Y.G.R.", "P.G.R.", "P.G.R.", "P.G.R.", "P.G.R.", "P.G.RR");
            // Tapping the bottom cell of each group leaves its special at the tapped cell after
            // the clear.
            foreach (int x in new[] { 0, 2, 4 })
            {
                Tap(w, x, 5);
                w.Wait(1);
            }
            // The five purples leave a line special whose direction is either H or V, the six
            // greens a bomb and the seven reds a colour bomb. The lone yellow from column 0 fell
            // to row 4.
            AssertBoard("?.?.?./?.?.?./?.?.?./?.?.?./Y.?.?./[HV].*.C?", w);
            Assert.Equal("17步", Text(w, "_txtTargetNumber"));
            // Three steps were used. 5 + 6 + 7 = 18 blocks at ten points each gives 180, and only
            // the seven reds count toward the red target: 30 - 7 = 23.
            Assert.Equal("180", Text(w, "_txtScore"));
            Assert.Equal("23", Text(w, "_lstTarTxt0"));
        }

        [Fact]
        public void FloodFillTakesTheGroupWithItsIceBreaksTouchingRocksOnlyAndFallsPastHoles()
        {
            // The board has a hole at (1,2), rocks at (4,0), (2,5) and (5,5), and frozen blocks at
            // (1,4) (red) and (2,4) (yellow).
            using var w = Play("\"r\":10,\"y\":5", 15, "YBYB#B", "BYBYRY", "Y.YBYB", "BYBYBY", "RryBYB", "RR#YB#");
            Tap(w, 1, 4);                                   // a frozen red
            w.Wait(1);
            Assert.Equal("15步", Text(w, "_txtTargetNumber"));
            // The frozen red on its own is not a move: no step is spent and the board stays as it
            // was.
            AssertBoard("YBYB#B/BYBYRY/Y.YBYB/BYBYBY/RryBYB/RR#YB#", w);
            Tap(w, 0, 5);                                   // four reds, one frozen; the rock beside them breaks
            w.Wait(1);
            // The frozen yellow fell onto the broken rock's cell, leaving its ice to the block above.
            AssertBoard("???B#B/??YYRY/Y.BBYB/BBYYBY/YYbBYB/BYYYB#", w);
            Assert.Equal("14步", Text(w, "_txtTargetNumber"));
            Assert.Equal("40", Text(w, "_txtScore"));
            Assert.Equal("6", Text(w, "_lstTarTxt0"));
            // Four reds at ten points each give 40, and the red target falls from 10 to 6. The
            // yellow target stays at 5 because the frozen yellow only fell and was not cleared.
            Assert.Equal("5", Text(w, "_lstTarTxt1"));
        }

        [Fact]
        public void SpecialsReachTheirRowColumnSquareOrColourAndChainWhileXzOnlyLeavesAtTheBottom()
        {
            // Specials sit at (0,2) H, (3,2) V, (5,2) X, (1,4) bomb, (5,4) V and (4,5) colour
            // bomb. Both targets are set at 99, so the level cannot end while the specials are
            // fired.
            using var w = Play("\"y\":99,\"b\":99", 20, "YBYBYB", "BYBYBY", "HBYVYX", "BYBYBY", "Y*YBYV", "BYBYCY");
            Tap(w, 0, 2);                                   // Hor: row 2, firing the Ver in it (column 3); not the Xz
            w.Wait(1);
            Assert.Equal("80", Text(w, "_txtScore"));
            // The X at (5,2) stays where it was, and column 3 refilled from the top.
            AssertBoard("?????B/YBY?YY/BYB?BX/BYB?BY/Y*Y?YV/BYB?CY", w);
            Tap(w, 1, 4);                                   // Bomb: the 8 around it
            w.Wait(1);
            Assert.Equal("160", Text(w, "_txtScore"));
            AssertBoard("?????B/????YY/????BX/????BY/YBY?YV/BYB?CY", w);
            Tap(w, 5, 4);                                   // Ver: column 5 but the Xz, which then falls out
            // The longer wait lets the X fall all the way out through the bottom.
            w.Wait(1.5f);
            Assert.Equal("210", Text(w, "_txtScore"));
            // The third target text reads 0 once the X has left the board.
            Assert.Equal("0", Text(w, "_lstTarTxt2"));
            Assert.DoesNotContain('X', Board(w));
            // The colour bomb may pick either colour. Counts are taken before the tap, so either
            // outcome can be checked exactly.
            string before = Board(w);
            int y = int.Parse(Text(w, "_lstTarTxt0")), b = int.Parse(Text(w, "_lstTarTxt1"));
            Tap(w, 4, 5);                                   // ColorBomb: every block of one colour
            w.Wait(2.5f);
            int ys = before.Count(c => c == 'Y'), bs = before.Count(c => c == 'B');
            // Either the yellow target drops by the yellows on the board and the score rises by
            // ten per yellow, or the same holds for blue. Example: 12 yellows before the tap means
            // a target lower by 12 and a score of 330.
            Assert.Contains((int.Parse(Text(w, "_lstTarTxt0")), int.Parse(Text(w, "_lstTarTxt1")), Text(w, "_txtScore")),
                new[] { (y - ys, b, (210 + 10 * ys).ToString()), (y, b - bs, (210 + 10 * bs).ToString()) });
        }

        [Fact]
        public void WithoutAPropAnAdBuysOneWhichTurnsTheTappedBlockIntoThatSpecial()
        {
            using var w = World.AtMain();
            // With no vertical prop in stock, the button opens the buy panel instead of arming the
            // prop.
            w.Click("MainUI/_btnVer");
            Assert.Equal("消除一行", Text(w, "_propBuyPnl/_txtPropIntro"));
            w.Click("MainUI/_propBuyPnl/_btnBuy");
            w.Wait(2);
            Assert.False(w.On("MainUI/_propBuyPnl"));
            Assert.Equal("x1", Text(w, "_lstPropCount0"));
            Assert.Equal(1, w.Server.Users.Single().Props[0]);
            // With a prop in stock the same button arms it, showing the use backdrop and the
            // selection frame of slot 0.
            w.Click("MainUI/_btnVer");                      // armed
            Assert.True(w.On("MainUI/_objPropUseBg") && w.On("MainUI/_lstObjPropBtnSel0"));
            Tap(w, 4, 0);
            w.Wait(1);
            // The tapped cell (4,0) became a V and nothing else changed. Using a prop costs no
            // step.
            AssertBoard("YYBBVB/BRBBBB/RBRRBY/YYRRYB/YRYYRR/RRRRYR", w);
            Assert.Equal("15步", Text(w, "_txtTargetNumber"));
            // Once the prop is spent, the count hides and the add button returns. The server count
            // goes back to 0 through a /prop request with op=dec and type=1.
            Assert.False(w.On("MainUI/_objPropUseBg") || w.On("MainUI/_lstPropCount0"));
            Assert.True(w.On("MainUI/_lstObjPropBtnAdd0"));
            Assert.Equal(0, w.Server.Users.Single().Props[0]);
            Assert.Contains(w.Server.RequestLog, r => r.StartsWith("/prop") && r.Contains("op=dec") && r.Contains("type=1"));
        }

        [Fact]
        public void PropOffersNeedACompletedAdThenWaitSixtySecondsAndStopAtTheDailyLimit()
        {
            // The server's daily limit on props is 2.
            using var w = World.AtMain(s => s.PropDailyMax = 2);
            w.Click("MainUI/_btnBomb");
            // A skipped ad grants nothing: the panel stays open, Props[2] stays 0, and the attempt
            // does not count toward the daily limit.
            Stubs.AdStandIn.NextView = Stubs.AdOutcome.Skip;
            w.Click("MainUI/_propBuyPnl/_btnBuy");
            w.Wait(2);
            Assert.True(w.On("MainUI/_propBuyPnl"));
            Assert.Equal(0, w.Server.Users.Single().Props[2]);
            w.Click("MainUI/_propBuyPnl/_btnBuy");
            w.Wait(2);
            Assert.Equal("x1", Text(w, "_lstPropCount2"));
            // Within 60 seconds of a granted ad, another prop button shows the cooldown tip and no
            // panel. The seconds shown are 60 or 59 depending on how much time has passed.
            w.Click("MainUI/_btnHor");
            Assert.Matches("^下次视频 (59|60)秒后可观看$", w.Host.CurrentTip());
            Assert.False(w.On("MainUI/_propBuyPnl"));
            w.Wait(61);
            w.Click("MainUI/_btnHor");
            w.Click("MainUI/_propBuyPnl/_btnBuy");
            w.Wait(2);
            // After the cooldown the second grant succeeds, which reaches the limit of 2.
            Assert.Equal("x1", Text(w, "_lstPropCount1"));
            w.Wait(61);
            w.Click("MainUI/_btnColorBomb");
            // Past the cooldown again, the limit tip shows and the panel stays closed.
            Assert.Equal("今日获取道具次数已达上限", w.Host.CurrentTip());
            Assert.False(w.On("MainUI/_propBuyPnl"));
        }

        [Fact]
        public void TutorialStepsOneToThreeChainAndAreNotShownAgain()
        {
            using var w = World.AtMain();
            // Closing the agreement form starts the tutorial at step 1.
            w.Click("AgreeUI/_btnClose_Base");
            foreach (int step in new[] { 1, 2, 3 })
            {
                Assert.True(w.On("MainUI/_teach/_objTeach" + step));
                w.Click("MainUI/_teach/_objTeach" + step);
                Assert.False(w.On("MainUI/_teach/_objTeach" + step));
            }
            // After a relaunch and eight seconds, step 1 stays hidden, so completion was stored.
            w.Launch();
            w.Wait(8);
            Assert.False(w.On("MainUI/_teach/_objTeach1"));
        }

        [Fact]
        public void TheLowStepsGuideShowsOnceEverAndTheStuckGuideOnlyWithNoMoveLeft()
        {
            // Each tap clears the only group, and only yellow falls in: a move is always left.
            using (var w = Play("\"r\":20", 6, "......", "......", "Y.....", "Y.....", "Y.....", "Y....."))
            {
                // With 6 steps and a red target of 20 that yellows cannot meet, five taps leave 1
                // step and the level never ends.
                for (int i = 1; i <= 5; i++)
                {
                    Tap(w, 0, 5);
                    // The last wait is longer so that any idle or stuck guide has time to appear.
                    w.Wait(i == 5 ? 4 : 1);
                    // The low-steps guide appears after the first tap only. Once dismissed, it
                    // stays hidden although the step count keeps falling.
                    Assert.Equal(i == 1, w.On("MainUI/_teach/_objTeach5Step"));
                    if (i == 1) w.Click("MainUI/_teach/_objTeach5Step");
                }
                Assert.Equal("1步", Text(w, "_txtTargetNumber"));
                Assert.False(w.On("MainUI/_teach/_objTeachN"));
            }
            // In a checkerboard no two neighbours share a colour, so there is no move. The tap at
            // (0,0) does nothing and the stuck guide appears after the wait.
            using (var w = Play("\"r\":20", 6, "YBYBYB", "BYBYBY", "YBYBYB", "BYBYBY", "YBYBYB", "BYBYBY"))
            {
                Tap(w, 0, 0);
                w.Wait(4);
                Assert.True(w.On("MainUI/_teach/_objTeachN"));
                w.Click("MainUI/_teach/_objTeachN");
                Assert.False(w.On("MainUI/_teach/_objTeachN"));
            }
        }
    }
}
