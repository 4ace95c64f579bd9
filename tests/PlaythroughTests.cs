/*
 * Plays a whole game from a script file copied next to the test assembly. It checks that key
 * messages, music cues and the credits appear in the output in the listed order.
 */
using System;
using System.IO;
using Xunit;

namespace Inject.Tests
{
    public class PlaythroughTests
    {
        [Fact]
        public void AWholeGameReachesTheCreditsThroughBothObjectivesAndTheBoss()
        {
            string script = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "playthrough.txt"));
            string output = GameScript.Run(script);
            string[] expected =
            {
                "A thrombus is blocking the vein.",
                "The blood clot has been pulled away. Proceed.",
                "RUN RUN RUN!",
                "You're very close to the heart now!",
                "The path is open. Now finish the job and blow up the heart!",
                "You've got company.",
                "music boss01",
                "RUN RUN RUN!",
                "Level Complete!",
                "music victory",
                "Programming, Models and Idea"
            };
            int iAt = 0;
            foreach (string text in expected)
            {
                // Searching from the previous match's start keeps the order. The repeated "RUN RUN
                // RUN!" has other texts between its two entries, so each entry needs its own
                // occurrence.
                int iFound = output.IndexOf(text, iAt, StringComparison.Ordinal);
                Assert.True(iFound >= 0, "not seen after the earlier steps: " + text);
                iAt = iFound;
            }
        }
    }
}
