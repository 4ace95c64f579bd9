/*
 * Runs scripts from a cold start, with no callback, through the intro, the main menu, Options and
 * Credits and the ways out, and checks the dumped screens. Waits in the scripts are set against
 * the screens' own timers, so each show lands in a known phase.
 */
using Xunit;

namespace Inject.Tests
{
    /// <summary>
    /// Start, intro, menu, Options, Credits and Exit, run from a command script.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void IntroShowsItsTimedTextsWhileTheMenuMusicPlays()
        {
            // Shows at about 0.05, 1.05 and 4.05 seconds fall in three intro phases, each checked
            // for one text that must be present and one that must not be yet.
            string[] screens = GameScript.Screens(GameScript.Run("wait 0.05\nshow\nwait 1\nshow\nwait 3\nshow\n"));
            Assert.Contains("text \"a game by\"", screens[0]);
            Assert.Contains("music menu", screens[0]);
            Assert.DoesNotContain("Jonas Brenner", screens[0]);
            Assert.Contains("text \"Jonas Brenner\"", screens[1]);
            Assert.Contains("text \"Tobias Kellner\"", screens[1]);
            Assert.DoesNotContain("INJECT", screens[1]);
            Assert.Contains("text \"INJECT\"", screens[2]);
        }

        /// <summary>
        /// Each way of skipping must reach the menu; the timed one needs just over ten seconds.
        /// </summary>
        [Theory]
        [InlineData("hold Enter 0.05\n")]
        [InlineData("hold Space 0.05\n")]
        [InlineData("hold LeftButton 0.05\n")]
        [InlineData("wait 10.05\n")]
        public void IntroIsSkippedByAKeyAClickOrTenSeconds(string skip)
        {
            string output = GameScript.Run(skip + "show\n");
            Assert.Contains("text \"Options\"", output);
        }

        [Fact]
        public void MenuStepsAndWrapsAndHoverSelects()
        {
            // Enter skips the intro and Up from the first item wraps to Exit. S steps down,
            // wrapping back to the first, and the mouse at y 560 selects Credits by hover.
            string output = GameScript.Run(
                "hold Enter 0.05\nwait 0.3\nshow\n" +
                "hold Up 0.05\nwait 0.1\nshow\n" +
                "hold S 0.05\nwait 0.1\nshow\n" +
                "mouse 160 560\nwait 0.05\nshow\n");
            string[] screens = GameScript.Screens(output);
            // The selected item is drawn in 139,0,0, the others in black.
            Assert.Contains("text \"Inject\" at 150,400 color 139,0,0", screens[0]);
            Assert.Contains("text \"Exit\" at 150,640 color 0,0,0", screens[0]);
            Assert.Contains("model Models\\bloodvessel x20", screens[0]);
            Assert.Contains("text \"Exit\" at 150,640 color 139,0,0", screens[1]);
            Assert.Contains("text \"Inject\" at 150,400 color 139,0,0", screens[2]);
            Assert.Contains("text \"Credits\" at 150,560 color 139,0,0", screens[3]);
        }

        [Fact]
        public void OptionsShowsComingSoonAndEnterGoesBack()
        {
            // Down then Enter from the first item opens Options, and Enter there goes Back to the
            // menu.
            string output = GameScript.Run("hold Enter 0.05\nwait 0.3\nhold Down 0.05\nhold Enter 0.05\nwait 0.05\nshow\nwait 0.1\nhold Enter 0.05\nshow\n");
            string[] screens = GameScript.Screens(output);
            Assert.Contains("text \"Coming\"", screens[0]);
            Assert.Contains("text \"soon...\"", screens[0]);
            Assert.Contains("text \"Back\"", screens[0]);
            Assert.Contains("text \"Options\"", screens[1]);
        }

        [Fact]
        public void CreditsRunTheirTextsAndEndBySpaceOrAt25Seconds()
        {
            // Two Downs with a wait between them reach Credits before Enter.
            const string toCredits = "hold Enter 0.05\nwait 0.3\nhold Down 0.05\nwait 0.15\nhold Down 0.05\nhold Enter 0.05\nwait 0.05\nshow\n";
            // The last show follows Space, which ends the credits early.
            string[] screens = GameScript.Screens(GameScript.Run(toCredits + "wait 20\nshow\nhold Space 0.05\nshow\n"));
            Assert.Contains("text \"Programming, Models and Idea\"", screens[0]);
            Assert.Contains("text \"Thank you\\n for playing!\"", screens[1]);
            Assert.Contains("text \"Options\"", screens[2]);

            // A second run without Space must return to the menu by itself after 25 seconds.
            screens = GameScript.Screens(GameScript.Run(toCredits + "wait 25\nshow\n"));
            Assert.Contains("text \"Options\"", screens[1]);
        }

        [Theory]
        [InlineData("hold Enter 0.05\nwait 0.3\nhold Up 0.05\nhold Enter 0.05\nwait 0.05\n")]
        [InlineData("hold Escape 0.05\n")]
        [InlineData("hold Enter 0.05\nwait 0.3\nhold Escape 0.05\n")]
        public void ExitAndEscapeEndTheRun(string script)
        {
            string output = GameScript.Run(script + "show\n");
            // Exiting ends the run before the show, so nothing is dumped.
            Assert.Equal("", output);
        }
    }
}
