/*
 * Picks worker names. When that setting is on and the Twitch connection is authenticated, it uses
 * recent chat nicknames; otherwise it draws at random from female and male name lists loaded once
 * from text assets.
 */
using System.Linq;
using TalraDor.Linq;
using UnityEngine;

public static class NameSystem {
    public static string[] FemaleNames;
    public static string[] MaleNames;

    static NameSystem() {
        // Splits on CR and LF and drops empty entries, so each non-blank line becomes one name.
        FemaleNames = Game.Settings.FemaleNameList.text.Split(new[] {'\r', '\n'},
            System.StringSplitOptions.RemoveEmptyEntries);
        MaleNames = Game.Settings.MaleNameList.text.Split(new[] {'\r', '\n'},
            System.StringSplitOptions.RemoveEmptyEntries);
    }

    public static string GetRandomName(World world) {
        if (GameSettings.Instance.TwitchViewerNames && TwitchManager.Instance.IsAuthenticated()) {
            // Takes the first of the last 10 chat nicknames not already used by a worker. If all
            // are taken, it falls back to a 50/50 pick between the two lists.
            foreach (var chatterName in TwitchManager.Instance.GetLastChatMessages(10).Select(m => m.Nickname)) {
                // make sure that the chatter name is not used by any other worker
                if (world.Workers.Values.All(worker => worker.Name != chatterName)) {
                    return chatterName;
                }
            }
        }

        if (Random.value < 0.5f) {
            return FemaleNames.RandomElement();
        }

        return MaleNames.RandomElement();
    }
}
