/*
 * Gives the debug panel one shared set of developer cheats and editable values. The Sort,
 * DisplayName and Category attributes group, order and label them. Many members edit
 * PlayerProfile.Instance.data in place and then call SaveProfile, which applies any pending level
 * shift, saves the profile, requests a fresh copy from the server and hides the panel. Battle
 * actions run a predicate over the simulation's objects and kill the matches through GameManager,
 * either once or every second from coroutines whose handles are kept in fields. Quest and
 * sponsored timers first ask the server for its time with QuestsNow and handle the reply in a
 * one-shot OnMessage handler. Battle cheats live in one semicolon-separated devOptions string that
 * typed properties parse and rewrite with regular expressions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

using Common;
using InGame.Utils;
using Lanes;
using Model;
using QuestModel = Model.Quest;
using RankModel = Model.Rank;

using ServiceMessages;
using UnityEngine;
using UnityEngine.SceneManagement;


/// <summary>
/// One shared instance is reached through Current. Setters whose change affects other displayed
/// values raise PropertyChanged with a property name, so a listener can re-read them.
/// </summary>
public sealed class SROptions
{
    /// <summary>
    /// The names of these values become the scene dev option through SceneEnum. UNKNOWN is never
    /// written: that setter skips it and leaves the current option in place.
    /// </summary>
    public enum Scene
    {
        UNKNOWN,
        castles,
        lava,
        snow,
        forest,
    }

    /// <summary>
    /// Each member name is turned into a string and compared with ServiceMessages.Unit.name by the
    /// Profile.Unit properties. It must therefore spell a stored unit name exactly. A name with no
    /// match makes those properties log an error and return a fallback.
    /// </summary>
    public enum Unit {
        ElementalMage, ElementalMageB, ElementalMageC,
        RobVulcanoC, RobVulcano, RobVulcanoB,
        DangerGirlC, DangerGirl, DangerGirlB,
        MoonKnightB, MoonKnightC, MoonKnight,
        HealerMonkB, HealerMonk,
        TeleporterB, TeleporterC,
        Thor, ThorB, ThorC,
        Rhino, RhinoC,
        Panda, PandaC, PandaB,
        ElfArcher, ElfArcherB,
        Engineer, EngineerB, EngineerC,
        Hook,
        MultiSummoner,
        DraconianPrince, DraconianPrinceC,
        CyclopsB, Cyclops,
        MechWarriorC, MechWarriorB,
        Poseidon, FireDragon, SerpentTree, SkeletonKing
    }

    /// <summary>
    /// Matched by name against profile.data.totem_units by the Profile.Totem_Unit properties, in
    /// the same way Unit is matched against units.
    /// </summary>
    public enum TotemUnit
    {
        FireDragonMinion,
        PoseidonMinion,
        SerpentTreeMinion,
        SkeletonKingMinion,
        FireDragonTower,
        PoseidonTower,
        SerpentTreeTower,
        SkeletonKingTower
    }

    /// <summary>
    /// Maps a pair of red/blue dev options onto one choice. YourTeam means only the red entry is
    /// set, EnemyTeam only the blue one, BothTeams both and None neither. The Tier3Time0 and
    /// FullMana properties read and write it that way.
    /// </summary>
    public enum Team
    {
        None,
        YourTeam,
        EnemyTeam,
        BothTeams
    }

    /// <summary>
    /// Displays an edit box for the range of values each NumberRange attribute is associated with.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NumberRangeAttribute : Attribute
    {
        public readonly double Max;
        public readonly double Min;

        public NumberRangeAttribute(double min, double max)
        {
            Min = min;
            Max = max;
        }
    }

    /// <summary>
    /// The amount to increment a number when the user presses the up or down arrow button.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IncrementAttribute : Attribute
    {
        public readonly double Increment;

        public IncrementAttribute(double increment)
        {
            Increment = increment;
        }
    }

    /// <summary>
    /// Controls the order of the options displayed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class SortAttribute : Attribute
    {
        public readonly int SortPriority;

        public SortAttribute(int priority)
        {
            SortPriority = priority;
        }
    }

    /// <summary>
    /// Used to change the name of the displayed option.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class DisplayNameAttribute : Attribute
    {
        public readonly string Name;

        public DisplayNameAttribute(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// Seconds of upgrade time left after UpgradeSoon. ScheduleNotification also uses it as its
    /// delay.
    /// </summary>
    private const double UPGRADE_SOON_NUM_SECONDS = 15;

    /// <summary>
    /// Handles of the running kill loops, one per mode. Null means the mode is off. Each Start
    /// method refuses to start a second loop while its handle is set, and each Stop method clears
    /// it after stopping the coroutine.
    /// </summary>
    private Coroutine destroyingUnits;
    private Coroutine destroyingEnemies;
    private Coroutine destroyingMinions;
    /// <summary>
    /// Pending level shift. The next SaveProfile adds it to every owned unit and then sets it back
    /// to zero.
    /// </summary>
    private int levelAddToAllAmount = 0;

    /// <summary>
    /// Selects which profile entry the Profile.Unit properties read and write. It starts on the
    /// first Unit member.
    /// </summary>
    private Unit unitSelect = Unit.ElementalMage;
    /// <summary>
    /// Selects which totem_units entry the Profile.Totem_Unit properties read and write.
    /// </summary>
    private TotemUnit totemUnitSelect = TotemUnit.FireDragonMinion;

    private static readonly SROptions _current = new SROptions();

    public event SROptionsPropertyChanged PropertyChanged;
    public static SROptions Current { get { return _current; } }

    /// <summary>
    /// Text that SendBeepCode appends to its fixed reward prefix.
    /// </summary>
    private string beepCode = String.Empty;

    /// <summary>
    /// Semicolon-separated battle cheat entries. Each entry is either a bare flag such as
    /// red.fullMana or a key:value pair such as scene:lava. Only the DevOptions property writes to
    /// it, so every change also raises a notification.
    /// </summary>
    public string devOptions = string.Empty;

    /// <summary>
    /// Does nothing when no handler is attached. Otherwise it passes this instance and the property
    /// name to the subscribers.
    /// </summary>
    public void OnPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, propertyName);
        }
    }

    // --- Scenes -------------------------------------------------------------

    [Category("Scenes")]
    public void Main_Menu()
    {
        // Loads the scene by name in single mode, which replaces every loaded scene.
        SceneManager.LoadScene("Main_Menu");
    }

    [Category("Scenes")]
    public void GameFlow()
    {
        SceneManager.LoadScene("GameFlow");
    }

    /// <summary>
    /// Each battle button loads the scene named Battle_ followed by the arena name.
    /// </summary>
    [Category("Scenes.Battle")]
    public void Castles() { SceneManager.LoadScene("Battle_castles"); }

    [Category("Scenes.Battle")]
    public void Lava() { SceneManager.LoadScene("Battle_lava"); }

    [Category("Scenes.Battle")]
    public void Snow() { SceneManager.LoadScene("Battle_snow"); }

    [Category("Scenes.Battle")]
    public void Forest() { SceneManager.LoadScene("Battle_forest"); }

    [Category("Scenes.Battle")]
    public void Tournament() { SceneManager.LoadScene("Battle_tournament"); }


    // --- Campaign -----------------------------------------------------------

    [Category("Campaign")]
    [DisplayName("Current")]
    public int CampaignCurrentBattle
    {
        get {
            // Index of the battle just before the first Locked entry. SkipWhile keeps the tail
            // starting at the first Locked, so Count minus the tail length is the number of
            // unlocked battles, and one less is the last of them. Example: Completed, Fight,
            // Locked, Locked gives 4 - 2 - 1 = 1. With no Locked entry the result is the last
            // index. With every entry locked, or with no profile or campaign list loaded, it is
            // -1.
            return (PlayerProfile.Instance
                 && PlayerProfile.Instance.data != null 
                 && PlayerProfile.Instance.data.campaignBattles != null)
                ? (
                    PlayerProfile.Instance.data.campaignBattles.Count
                    - PlayerProfile.Instance.data.campaignBattles.SkipWhile(b => b.status != Campaign.Status.Locked).Count()
                    - 1
                    )
                : (-1);
        }
        set {
            if(PlayerProfile.Instance
                && PlayerProfile.Instance.data != null
                && PlayerProfile.Instance.data.campaignBattles != null)
            {
                var campaign = PlayerProfile.Instance.data.campaignBattles;

                // Caps the index at the last battle so campaign[value] stays inside the list. Only
                // the upper end is capped, so callers must pass zero or more.
                value = Math.Min(value, campaign.Count - 1);

                // Battles before the chosen one become Completed, the chosen one Fight, and later
                // ones Locked. Example: value 2 on five battles gives Completed, Completed, Fight,
                // Locked, Locked. This setter only changes the list in memory and does not save.
                for(int i = 0; i < value; ++i)
                {
                    campaign[i].status = Campaign.Status.Completed;
                }
                campaign[value].status = Campaign.Status.Fight;
                for(int i = value + 1; i < campaign.Count; ++i)
                {
                    campaign[i].status = Campaign.Status.Locked;
                }
            }
        }
    }

    [Category("Campaign")]
    [DisplayName("Locked")]
    public void CampaignLocked()
    {
        // Reads the campaign without checking for a loaded profile, so it needs one. Once every
        // battle is Locked, the Current getter reads -1.
        var campaign = PlayerProfile.Instance.data.campaignBattles;
        foreach (var battle in campaign)
        {
            battle.status = Campaign.Status.Locked;
        }
        SaveProfile();
    }

    // --- Battle -------------------------------------------------------------

    [Sort(10)]
    [Category("Battle")] [DisplayName("Kill All Towers")]
    public void DestroyAllTowers() {
        // Matches towers of both teams. Unlike the own and enemy variants, it leaves minions
        // alive.
        DestroyUnits(GameManager.Instance,
            o => o.type == GameObjectType.Tower
        );
    }

    [Sort(11)]
    [Category("Battle")] [DisplayName("Kill own towers")]
    public void DestroyYourTowers()
    {
        var gameManager = GameManager.Instance;
        // The filter runs per object and calls GetPlayerTeam each time, so towers and minions are
        // split by the player's team as the battle currently reports it.
        DestroyUnits(gameManager,
            o => (o.type == GameObjectType.Tower || o.type == GameObjectType.Minion) && o.team == gameManager.GetPlayerTeam()
        );
    }

    [Sort(12)]
    [Category("Battle")]
    [DisplayName("Kill enemy towers")]
    public void DestroyHisTowers()
    {
        var gameManager = GameManager.Instance;
        DestroyUnits(gameManager,
            o => (o.type == GameObjectType.Tower || o.type == GameObjectType.Minion) && o.team != gameManager.GetPlayerTeam()
        );
    }

    [Sort(21)]
    [Category("Battle")]
    [DisplayName("Kill own units")]
    public void DestroyYourUnits()
    {
        var gameManager = GameManager.Instance;
        DestroyUnits(gameManager,
            o => (o.type == GameObjectType.Unit || o.type == GameObjectType.Minion) && o.team == gameManager.GetPlayerTeam()
        );
    }

    [Sort(22)]
    [Category("Battle")]
    [DisplayName("Kill enemy units")]
    public void DestroyHisUnits()
    {
        var gameManager = GameManager.Instance;
        DestroyUnits(gameManager,
            o => (o.type == GameObjectType.Unit || o.type == GameObjectType.Minion) && o.team != gameManager.GetPlayerTeam()
        );
    }

    private IEnumerator DestroyUnitsEvery(float time, GameManager gameManager, Func<Common.GameObject, bool> where)
    {
        var first = true;
        // The loop never exits by itself. It runs until the matching Stop method calls
        // StopCoroutine on the stored handle.
        while (true)
        {
            // Only the first pass hides the debug panel. Later passes keep the panel as it is
            // while the loop keeps killing.
            DestroyUnits(gameManager, where, closePanel: first);
            first = false;
            // Waits the given number of seconds, measured in Unity's scaled game time, between
            // passes.
            yield return new WaitForSeconds(time);
        }
    }

    [Sort(26)]
    [Category("Battle")]
    [DisplayName("No units mode")]
    public void StartNoUnitsMode()
    {
        var gameManager = GameManager.Instance;
        // The coroutine is started on the GameManager component and its handle is kept.
        // StopNoUnitsMode needs this handle to end the loop.
        if (destroyingUnits == null)
        {
            // Kills units and minions of both teams once per second.
            destroyingUnits =
                gameManager.StartCoroutine(DestroyUnitsEvery(1,
                    gameManager,
                    o => o.type == GameObjectType.Unit || o.type == GameObjectType.Minion));
            Debug.Log("No u mode started!");
        }
        else
            Debug.LogError("units already disabled!");
    }

    [Sort(27)]
    [Category("Battle")]
    [DisplayName("Stop no units mode")]
    public void StopNoUnitsMode() {
        GameManager gameManager = GameManager.Instance;
        if (destroyingUnits != null)
        {
            // Stops the loop on the same GameManager that started it. The handle is then cleared
            // so the mode can be started again.
            gameManager.StopCoroutine(destroyingUnits);
            destroyingUnits = null;
            Debug.Log("No units mode stopped!");
        }
        else
            Debug.LogError("No units mode was not active!");
    }

    [Sort(28)]
    [Category("Battle")]
    [DisplayName("No enemies mode")]
    public void StartNoEnemiesMode()
    {
        var gameManager = GameManager.Instance;
        if (destroyingEnemies == null)
        {
            // Kills only non-player units and minions every second, so the player's own army keeps
            // fighting.
            destroyingEnemies =
                gameManager.StartCoroutine(DestroyUnitsEvery(1,
                    gameManager,
                    o => (o.type == GameObjectType.Unit || o.type == GameObjectType.Minion) && o.team != gameManager.GetPlayerTeam()));
            Debug.Log("No enemies mode started!");
        }
        else
            Debug.LogError("Enemy units already disabled!");
    }

    [Sort(29)]
    [Category("Battle")]
    [DisplayName("Stop no enemies mode")]
    public void StopNoEnemiesMode() {
        GameManager gameManager = GameManager.Instance;
        if (destroyingEnemies != null)
        {
            gameManager.StopCoroutine(destroyingEnemies);
            destroyingEnemies = null;
            Debug.Log("No enemies mode stopped!");
        }
        else
            Debug.LogError("No enemies mode was not active!");
    }

    [Sort(28)]
    [Category("Battle")]
    [DisplayName("No minions mode")]
    public void StartNoMinionsMode()
    {
        var gameManager = GameManager.Instance;
        if (destroyingMinions == null)
        {
            // Kills minions of both teams every second. Towers and regular units are left alone.
            destroyingMinions =
                gameManager.StartCoroutine(DestroyUnitsEvery(1,
                    gameManager,
                    o => o.type == GameObjectType.Minion));
                Debug.Log("No minions mode started!");
        }
        else
            Debug.LogError("Minions already disabled!");
    }

    [Sort(29)]
    [Category("Battle")]
    [DisplayName("Stop no minions mode")]
    public void StopNoMinionsMode() {
        GameManager gameManager = GameManager.Instance;
        if (destroyingMinions != null)
        {
            gameManager.StopCoroutine(destroyingMinions);
            destroyingMinions = null;
            Debug.Log("No minions mode stopped!");
        }
        else
            Debug.LogError("No minions mode was not active!");
    }

    [Sort(20)]
    [Category("Battle")]
    [DisplayName("Kill all units")]
    public void DestroyAllUnits() {
        DestroyUnits(GameManager.Instance,
            o => o.type == GameObjectType.Unit || o.type == GameObjectType.Minion
        );
    }

    [Sort(1)]
    [Category("Battle")] [DisplayName("Win")]
    public void WinMatch() {
        var gameManager = GameManager.Instance;
        // Winning is done by killing every Invoker that is not on the player's team. The match is
        // not ended through EndMatch; only DrawMatch uses that.
        DestroyUnits(gameManager,
            o => o.type == GameObjectType.Invoker && o.team != gameManager.GetPlayerTeam()
        );
    }

    [Sort(3)]
    [Category("Battle")] [DisplayName("Draw")]
    public void DrawMatch() {
        // A draw has no kill-based equivalent, so it goes through the development end-match hook
        // with the Draft result.
        EndMatch(MessageType.EndMatchResult.Draft);
    }

    [Sort(2)]
    [Category("Battle")]
    [DisplayName("Lose")]
    public void LoseMatch() {
        var gameManager = GameManager.Instance;
        // Losing mirrors WinMatch: every Invoker on the player's team is killed.
        DestroyUnits(gameManager,
            o => o.type == GameObjectType.Invoker && o.team == gameManager.GetPlayerTeam()
        );
    }

    private void EndMatch(MessageType.EndMatchResult result) {
        GameManager gameManager = GameManager.Instance;
        // A null GameManager is treated as not being in a battle. The method logs and returns
        // before touching the panel.
        if (gameManager == null) {
            Debug.LogError("Win/Lose Match button only works while you're playing a battle." );
            return;
        }

        gameManager.DevelopmentEndMatch(result);
        SRDebug.Instance.HideDebugPanel();
    }

    /// <summary>
    /// Filters every simulation object with the predicate and kills each match through
    /// DevelopmentKill. closePanel defaults to true for one-off buttons; the repeating loops pass
    /// false after their first pass. Without a GameManager it only logs.
    /// </summary>
    private void DestroyUnits(GameManager gameManager, Func<Common.GameObject, bool> where, bool closePanel = true) {
        if (gameManager == null) {
            Debug.LogError("Match buttons only work while you're playing a battle." );
            return;
        }

        foreach (Common.GameObject o in gameManager.GetSimulation().GetObjects().Where(where)) {
            gameManager.DevelopmentKill(o);
        }

        if (closePanel)
        {
            SRDebug.Instance.HideDebugPanel();
        }
    }

    [Sort(10)]
    [Category("Battle")] [DisplayName("Invoker powerup")]
    public void InvokerPowerup() {
        GameManager gameManager = GameManager.Instance;
        // Deploys an Invoker powerup through the current GameManager.
        gameManager.DeployPowerup(UnitType.Invoker);
    }

    [Sort(1000)]
    [Category("Battle")] [DisplayName("Test Rejoin")]
    public void ForceStateRestore() {
        var gameManager = GameManager.Instance;
        // Asks the GameManager to run its development state restore, the path the button label
        // calls a rejoin test.
        gameManager.DevelopmentRestore();
    }

    [Sort(1000)]
    [Category("Battle")]
    [DisplayName("Trigger Timeout")]
    public void TriggerTimeout() {
        // The error code is stored before the broadcast, so listeners that read
        // ConnectionError.lastError while handling GAME_ON_ERROR see the timeout reason.
        ConnectionError.lastError = "game_ping_timeout";
        Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, "Ping was too high");
    }


    // --- Profile ------------------------------------------------------------

    [Category("Profile")]
    [DisplayName("Save Profile")]
    [Sort(10000)]
    public void SaveProfile()
    {
        PlayerProfile profile = PlayerProfile.Instance;
        if (profile == null) return;

        // Applies the AddLevelToAll shift to regular, totem and disabled units alike. Only owned
        // units (level above 0) change, and the result is clamped to 1..MaxLevel, so a negative
        // shift never relocks a unit. Example: level 3 with -5 becomes 1; level 9 with +5 and a
        // max of 10 becomes 10.
        if (levelAddToAllAmount != 0)
        {
            foreach (ServiceMessages.Unit unit in profile.data.units)
            {
                // The cap comes from the content parser per unit name, so different units can have
                // different maxima.
                int maxLevel = Model.Unit.MaxLevel(unit.name, Lanes.Content.Parser);
                if (unit.level > 0)
                {
                    unit.level = Clamp(unit.level + levelAddToAllAmount, 1, maxLevel);
                }
            }

            foreach (ServiceMessages.Unit unit in profile.data.totem_units)
            {
                int maxLevel = Model.Unit.MaxLevel(unit.name, Lanes.Content.Parser);
                if (unit.level > 0)
                {
                    unit.level = Clamp(unit.level + levelAddToAllAmount, 1, maxLevel);
                }
            }

            foreach (ServiceMessages.Unit unit in profile.data.disabled_units)
            {
                int maxLevel = Model.Unit.MaxLevel(unit.name, Lanes.Content.Parser);
                if (unit.level > 0)
                {
                    unit.level = Clamp(unit.level + levelAddToAllAmount, 1, maxLevel);
                }
            }
        }

        // Reset so the shift is applied once only, even though many other buttons also end in
        // SaveProfile.
        levelAddToAllAmount = 0;

        // Saves locally first and then sends ProfileRequest, so the server's copy comes back after
        // the local write.
        profile.SaveAll();

        ClientSession.instance.Send("ProfileRequest");
        SRDebug.Instance.HideDebugPanel();
    }

    private int Clamp(int val, int min, int max)
    {
        // Returns min when val is at or below min, max when val is at or above max, and val
        // otherwise. Example: Clamp(12, 1, 10) is 10 and Clamp(0, 1, 10) is 1.
        return val > min ? (val < max ? val : max) : min;
    }

    /// <summary>
    /// Reads a public field of the profile data by name through reflection and casts it to int. The
    /// name must match an int field exactly; a rename in the data class breaks callers at run time,
    /// not at compile time. Returns 0 when no profile or data is loaded.
    /// </summary>
    private int GetProfileProperty(string property)
    {
        PlayerProfile profile = PlayerProfile.Instance;
        if (!profile || profile.data == null) return 0;
        return (int)profile.data.GetType().GetField(property).GetValue(profile.data);
    }

    /// <summary>
    /// Writes an int to a field of the profile data by name. The profile must have its data loaded,
    /// because only the profile itself is checked for null.
    /// </summary>
    private void SetProfileProperty(string property, int value)
    {
        PlayerProfile profile = PlayerProfile.Instance;
        if (profile == null) return;
        profile.data.GetType().GetField(property).SetValue(profile.data, value);
    }

    /// <summary>
    /// Same lookup as GetProfileProperty but on data.pub. It returns 0 only when the profile is
    /// missing, not when its data is.
    /// </summary>
    private int GetPublicProfileProperty(string property)
    {
        PlayerProfile profile = PlayerProfile.Instance;
        if (profile == null) return 0;
        return (int)profile.data.pub.GetType().GetField(property).GetValue(profile.data.pub);
    }

    private void SetPublicProfileProperty(string property, int value)
    {
        PlayerProfile profile = PlayerProfile.Instance;
        if (profile == null) return;
        profile.data.pub.GetType().GetField(property).SetValue(profile.data.pub, value);
    }

    /// <summary>
    /// Generic form used where the field type is known to the caller, for example Elo reading an
    /// int. It returns default(T) without a profile.
    /// </summary>
    private T GetPublicProfileProperty<T>(string property)
    {
        PlayerProfile profile = PlayerProfile.Instance;
        if (profile == null) return default(T);
        return (T)profile.data.pub.GetType().GetField(property).GetValue(profile.data.pub);
    }

    /// <summary>
    /// Generic write to a data.pub field. The value's runtime type must fit the field, or
    /// reflection rejects it.
    /// </summary>
    private void SetPublicProfileProperty<T>(string property, T value)
    {
        PlayerProfile profile = PlayerProfile.Instance;
        if (profile == null) return;
        profile.data.pub.GetType().GetField(property).SetValue(profile.data.pub, value);
    }

    [Sort(0)]
    [Category("Profile")]
    public void ResetPlayerProfile() {
        // Sends the reset, the guaranteed gacha request and a profile request back to back.
        // OnResetComplete then waits for the ProfileLoaded reply to apply the starter unlocks.
        ClientSession.instance.Send("ProfileReset");
        ClientSession.instance.Send("GachaGuaranteed");
        ClientSession.instance.Send("ProfileRequest");
        ClientSession.instance.OnMessage += OnResetComplete;

        if (Tutorial.Instance != null)
        {
            // Also resets the tutorial with an empty argument when a tutorial object exists in the
            // scene.
            Tutorial.Instance.ResetTutorial(string.Empty);
        }

        SRDebug.Instance.HideDebugPanel();

        Debug.Log("Player profile has been successfully reset.");
    }

    [Sort(10)]
    [Category("Profile")]
    public void UnlockAllUnits() {
        PlayerProfile profile = PlayerProfile.Instance;
        if (profile == null) return;

        // Raises every level-0 unit to level 1 and leaves higher levels as they are.
        foreach (ServiceMessages.Unit unit in profile.data.units) {
            unit.level = Math.Max(1, unit.level);
        }

        foreach (ServiceMessages.Unit unit in profile.data.totem_units)
        {
            unit.level = Math.Max(1, unit.level);
        }

        foreach (ServiceMessages.Unit unit in profile.data.disabled_units) {
            unit.level = Math.Max(1, unit.level);
        }

        // SaveProfile also applies any pending AddLevelToAll shift, which now reaches the newly
        // unlocked units because their level is above 0.
        SaveProfile();

        Debug.Log("Units successfully unlocked.");
    }

    [Sort(11)]
    [Category("Profile")]
    public int AddLevelToAll { get { return levelAddToAllAmount; } set { levelAddToAllAmount = value; } }

    [Sort(12)]
    [Category("Profile")]
    public void UpgradeSoon() {
        PlayerProfile profile = PlayerProfile.Instance;
        if (profile == null) return;

        ServiceMessages.UnitUpgrade upgrade = profile.data.unit_upgrade;
        if (upgrade == null) {
            Debug.Log("Cheat Error: There is no active upgrade in progress.");
            return;
        }

        string unitName = upgrade.unit;
        ServiceMessages.Upgrade us = Model.Unit.FindUpgrade(unitName, profile.data, Lanes.Content.Parser);
        // Backdates the start so the upgrade finishes UPGRADE_SOON_NUM_SECONDS from now. With a
        // 3600-second upgrade, started = now - 3600 + 15 seconds, and started + 3600 = now + 15.
        // Server time is used so the result agrees with the server's clock.
        DateTime started = CurrentServerTime.Instance.now().AddSeconds(-us.time + UPGRADE_SOON_NUM_SECONDS);
        profile.data.unit_upgrade.started = started;
        SaveProfile();

        Debug.Log("Upgrade will finish in " + UPGRADE_SOON_NUM_SECONDS + " seconds.");
    }

    [Category("Profile")]
    [Sort(21)]
    public int NumBattles {
        // Fields passed by string, such as numBattles and gems, must match the profile data field
        // names exactly.
        get { return GetProfileProperty("numBattles"); }
        set { SetProfileProperty("numBattles", value); }
    }

    [Category("Profile")]
    [Sort(22)]
    public int Season {
        get { return GetPublicProfileProperty("season"); }
        set { SetPublicProfileProperty("season", value); }
    }

    [Category("Profile")]
    [Sort(23)]
    public int Gems {
        get { return GetProfileProperty("gems"); }
        set { SetProfileProperty("gems", value); }
    }

    [Category("Profile")]
    [Sort(24)]
    public string SetLanguage
    {
        // Reads and writes the language through LocUtils instead of the profile.
        get { return LocUtils.GetLanguage(); }
        set { LocUtils.SetLanguage(value); }
    }

    [Category("Profile")]
    [Sort(25)]
    public void RateTheApp() {
        // Clears the rating flag and backdates the last reminder by RATE_THE_APP_TIME seconds, so
        // that interval counts as already passed. The date is written with DateTime.ToString, so
        // its text follows the current culture and local time.
        PlayerPrefs.SetInt("rating_done", 0);
        PlayerPrefs.SetString("last_remainder_date", DateTime.Now.AddSeconds(-Lanes.Content.Globals.GetInt("RATE_THE_APP_TIME")).ToString());
    }

    [Category("Profile")]
    [Sort(26)]
    public void EarlierClanJoinDate()
    {
        // Sets the join date to the earliest DateTime. Unlike most Profile actions, this one does
        // not call SaveProfile.
        PlayerProfile.Instance.data.clanJoinDate = DateTime.MinValue;
    }

    [Category("Profile")]
    [Sort(27)]
    public void EarlierLastBossFight() {
        // Moves the last boss fight time back to the earliest DateTime without saving.
        PlayerProfile.Instance.data.clanQuestLastTaken = DateTime.MinValue;
    }

    [Category("Profile")]
    [Sort(28)]
    public int ClanQuestBattles
    {
        get { return GetProfileProperty("clanQuestBattles"); }
        set { SetProfileProperty("clanQuestBattles", value); }
    }

    [Sort(30)]
    [Category("Profile")]
    public int CoinsCommon
    {
        // Reads clanCoins by position. The three Coins properties use entries 0, 1 and 2, so the
        // list must hold at least three.
        get { return PlayerProfile.Instance.data.clanCoins[0].value; }
        set { PlayerProfile.Instance.data.clanCoins[0].value = value; }
    }

    [Category("Profile")]
    [Sort(31)]
    public int CoinsRare
    {
        get { return PlayerProfile.Instance.data.clanCoins[1].value; }
        set { PlayerProfile.Instance.data.clanCoins[1].value = value; }
    }

    [Sort(32)]
    [Category("Profile")]
    public int CoinsEpic
    {
        get { return PlayerProfile.Instance.data.clanCoins[2].value; }
        set { PlayerProfile.Instance.data.clanCoins[2].value = value; }
    }


    [Category("Profile")]
    [Sort(33)]
    public void ResetLastFeedSeen() {
        // Sets last_feed to the earliest DateTime and saves. ResetLastFeed in the Feeds group does
        // the same.
        PlayerProfile.Instance.data.last_feed = DateTime.MinValue;
        SaveProfile();
    }

    [Sort(34)]
    [Category("Profile")]
    public void MigrationReset() {
        // Clears the migrated_v2_0 flag and saves.
        PlayerProfile.Instance.data.migrated_v2_0 = false;
        SaveProfile();
    }

    [Category("Profile")]
    [Sort(35)]
    public void ElitePopupReset() {
        PlayerProfile.Instance.data.seenElitePopup = false;
        SaveProfile();
    }

    [Category("Profile")]
    [Sort(36)]
    public Model.Season.AvatarBorder AvatarBorder {
        // Edits the avatar border on the public profile data without saving.
        get { return PlayerProfile.Instance.data.pub.avatar_border; }
        set { PlayerProfile.Instance.data.pub.avatar_border = value; }
    }

    [Category("Profile")]
    [Sort(37)]
    public void JustJoinedClan() {
        // Uses the server's current time, so clan age counts from the server's clock.
        PlayerProfile.Instance.data.clanJoinDate = CurrentServerTime.Instance.now();
    }

    [Sort(38)]
    [Category("Profile")]
    public void ResetJoinedClan()
    {
        // Same reset as EarlierClanJoinDate, listed again under its own button.
        PlayerProfile.Instance.data.clanJoinDate = DateTime.MinValue;
    }

    private void OnResetComplete(ServiceMessages.Message m) {
        // Ignores every message until ProfileLoaded. It then unsubscribes first, so a later
        // profile load does not run the unlock step again.
        if (m.Type == "ProfileLoaded") {
            ClientSession.instance.OnMessage -= OnResetComplete;
            PlayerProfile profile = PlayerProfile.Instance;
            profile.data.ParseFromMessage(m);

            // Sorts the unlock order by throws and takes from each entry the token at the
            // profile's unlock_preset. This yields the unit names in the order they unlock.
            IEnumerable<string> unlocks = Lanes.Content.Parser.unlockOrder.
                OrderBy(r => r.throws).
                Select(r => r.tokens.ElementAtChecked(profile.data.unlock_preset));

            foreach (string unlock in unlocks) {
                // Stops as soon as no army has fewer than 5 heroes. With no armies at all, Any is
                // false and the loop stops before unlocking anything.
                if (!profile.data.armies.Any(a => a.heroes.Count < 5)) {
                    break;
                }

                ServiceMessages.Unit unit = profile.data.units.Find(u => u.name == unlock);
                // Unlocks only units still at level 0, so units the reset already owns keep their
                // level.
                if (unit.level == 0) {
                    unit.level = 1;
                }
            }

            // Saves the unlocks and asks the server for the profile again.
            profile.SaveAll();

            ClientSession.instance.Send("ProfileRequest");
        }
    }

    #region XP
    [DisplayName("Level"), Sort(100)]
    [Category("Profile.Level")]
    public int Level
    {
        // Returns -1 when no profile or data is loaded. Otherwise the level is derived from the
        // profile data through Model.Profile.GetLevel.
        get { return !PlayerProfile.Instance || PlayerProfile.Instance.data == null ? -1 : Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser); }
        set
        {
            int current = Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser);
            if (current != value)
            {
                // The xp table is keyed by the level below, as a string. Level 5 reads key "4",
                // whose xp becomes the new total. Levels 1 and below map to 0 XP. Levels with no
                // key leave the profile unchanged.
                var key = (value - 1).ToString();
                if (value <= 1 || Lanes.Content.Parser.xp.ContainsKey(key))
                {
                    var newXP = value > 1 ? Lanes.Content.Parser.xp[key].xp : 0;

                    // Applied as a difference through AddXP rather than by writing xp. Example:
                    // with 300 XP now and a target total of 1000, it adds 700.
                    Model.Profile.AddXP(newXP - PlayerProfile.Instance.data.pub.xp, PlayerProfile.Instance.data, Lanes.Content.Parser);
                }
            }

            // Raised even when nothing changed, so the panel re-reads the level it shows.
            OnPropertyChanged("Level");
        }
    }

    [DisplayName("XP"), Sort(101)]
    [Category("Profile.Level")]
    public int XP
    {
        get { return GetPublicProfileProperty("xp"); }
        set
        {
            // Writes the raw xp field directly, unlike Level and ApplyXPDelta, which both go
            // through AddXP.
            SetPublicProfileProperty("xp", value);
            OnPropertyChanged("XP");
        }
    }

    [DisplayName("XP delta"), Sort(112)]
    [Category("Profile.Level")]
    public int XPDelta { get; set; }

    [Sort(113)]
    [Category("Profile.Level")]
    [DisplayName("Apply Delta")]
    public void ApplyXPDelta()
    {
        // The delta may be negative. It is cleared afterwards, so a second press does not apply it
        // again.
        Model.Profile.AddXP(XPDelta, PlayerProfile.Instance.data, Lanes.Content.Parser);
        XPDelta = 0;
    }
    #endregion

    #region Elo
    [DisplayName("Rank"), Sort(500)]
    [Category("Profile")]
    public int Rank {
        get { return GetPublicProfileProperty("rank"); }
        set
        {
            string newRankString = value.ToString();
            // Only rank numbers present in the Ranks table are accepted; any other value is
            // ignored completely.
            if(Lanes.Content.Ranks.ContainsKey(newRankString))
            {
                SetPublicProfileProperty("rank", value);
                // Raises Elo to the new rank's threshold when it is below it. The Elo setter then
                // runs Validate on the profile.
                if (Elo < Lanes.Content.Ranks[newRankString].elo)
                {
                    Elo = Lanes.Content.Ranks[newRankString].elo;
                }

                if (Lanes.Content.Ranks.ContainsKey((value - 1).ToString()))
                {
                    if (Elo > Lanes.Content.Ranks[(value - 1).ToString()].elo)
                    {
                        Elo = Lanes.Content.Ranks[newRankString].elo;
                    }
                }

                // Writes the final Elo back to the public profile field.
                SetPublicProfileProperty("elo", Elo);
            }  
        }
    }

    [DisplayName("ELO"), Sort(501)]
    [Category("Profile")]
    public int Elo {
        get { return GetPublicProfileProperty<int>("elo"); }
        set {
            // Every write is followed by Rank.Validate on the whole profile data.
            SetPublicProfileProperty("elo", value);
            RankModel.Validate(PlayerProfile.Instance.data, Lanes.Content.Parser);
        }
    }
    #endregion

    [Category("Bundles")]
    public void ResetStarterPack() {
        // Does nothing when there is no starter pack. Otherwise it clears the pack's sku and
        // saves.
        if (PlayerProfile.Instance.data.starter_pack != null) {
            PlayerProfile.Instance.data.starter_pack.sku = string.Empty;
            SaveProfile();
        }
    }

    [Category("Bundles")]
    public void SpeedUpStarterPack() {
        if (PlayerProfile.Instance.data.starter_pack != null) {
            // Sets the finish time to the server's current time.
            PlayerProfile.Instance.data.starter_pack.finished = CurrentServerTime.Instance.now();
            SaveProfile();
        }
    }

    [Category("Bundles")]
    public void SpeedUpCurrentBundle()
    {
        if (PlayerProfile.Instance.data.current_bundle != null)
        {
            // Sets the current bundle's finish time to server now, when a bundle exists.
            PlayerProfile.Instance.data.current_bundle.finished = CurrentServerTime.Instance.now();
            SaveProfile();
        }
    }

    [Category("Bundles")]
    public void SetTargetedBundle_6() {
        if (PlayerProfile.Instance.data.current_bundle != null) {
            // Overwrites the current bundle's sku and id with fixed values and saves. BundleUnlock
            // writes the same pair.
            PlayerProfile.Instance.data.current_bundle.sku = "sku_13";
            PlayerProfile.Instance.data.current_bundle.bundle_id = "targeted_bundle_6";
            SaveProfile();
        }
    }

    [Category("Bundles")]
    public void BundleUnlock() {
        if (PlayerProfile.Instance.data.current_bundle != null) {
            PlayerProfile.Instance.data.current_bundle.sku = "sku_13";
            PlayerProfile.Instance.data.current_bundle.bundle_id = "targeted_bundle_6";
            // Takes the first unit in list order that is still at level 0 as the bundle's hero.
            var unlockHero = PlayerProfile.Instance.data.units.Where(unit => unit.level == 0).FirstOrDefault().name;
            PlayerProfile.Instance.data.current_bundle.unlock_hero = unlockHero;
            SaveProfile();
        }
    }

    [Category("Bundles")]
    public void ResetShopOffers() {
        // Drops the stored shop offers entirely, then saves.
        PlayerProfile.Instance.data.shopOffers = null;
        SaveProfile();
    }

    [Category("Beeping")]
    public void ClearBeeps() {
        // Empties the beep list and saves.
        PlayerProfile.Instance.data.beeps.Clear();
        SaveProfile();
    }

    [Category("Beeping")]
    public string BeepCode { get { return beepCode; } set { beepCode = value; } }

    [Category("Beeping")]
    public void SendBeepCode()
    {
        // Sends the entered code, appended to the fixed reward prefix, as a received beep.
        ClientSession.instance.Send("Beeping.BeepReceived", "titanbrawl:reward/" + beepCode);
    }

    #region Account
    [DisplayName("Device User")]
    [Category("Account")]
    public int DeviceUserId
    {
        // Stored in PlayerPrefs, not in the profile. A missing key reads as 0.
        get { return PlayerPrefs.GetInt("DeviceUserId"); }
        set { PlayerPrefs.SetInt("DeviceUserId", value); }
    }

    [Category("Account")]
    public void Reload()
    {
        // Restarts the client session and then hides the panel.
        ClientSession.instance.RestartClient();
        SRDebug.Instance.HideDebugPanel();
    }

    [Category("Account")]
    public void UnlinkDevice()
    {
        // Calls LinkRestore with force set to true.
        AccountManager.Instance.LinkRestore(force: true);
    }
    #endregion Account

    #region Feeds
    [DisplayName("Reset Last Feed")]
    [Category("Feeds")]
    public void ResetLastFeed()
    {
        // Same effect as ResetLastFeedSeen: last_feed goes back to the earliest DateTime and the
        // profile is saved.
        PlayerProfile.Instance.data.last_feed = DateTime.MinValue;
        SaveProfile();
    }
    #endregion Feeds

    #region Achievements

    private void DebugAchievements() {
        List<ServiceMessages.Achievement> achievements = PlayerProfile.Instance.data.achievements;

        // Resets all entries except the last, and spreads their values linearly from 0 up to the
        // goal. With 5 achievements, indices 0 to 3 get 0/3, 1/3, 2/3 and 3/3 of each goal. The
        // list needs at least three entries for the divisor and the indices below.
        for (int i = 0; i < achievements.Count - 1; ++i) {
            ServiceMessages.Achievement achievement = achievements[i];
            Model.Achievement model = Lanes.Content.Achievements[achievement.id];
            achievement.completed = false;
            achievement.claimed = false;
            achievement.seen = false;
            achievement.value = (int)((float)i / (float)(achievements.Count - 2) * Model.Achievements.GetGoal(model, Lanes.Content.Parser));
        }

        // The next-to-last entry is marked completed, and the last one is set to its goal and
        // marked completed, claimed and unseen.
        achievements[achievements.Count - 2].completed = true;
        ServiceMessages.Achievement achievementToComplete = achievements[achievements.Count - 1];
        achievementToComplete.value = Model.Achievements.GetGoal(achievementToComplete, Lanes.Content.Parser);
        achievementToComplete.completed = true;
        achievementToComplete.claimed = true;
        achievementToComplete.seen = false;

        SaveProfile();
    }

    private void DebugAchievementsClaimable() {
        List<ServiceMessages.Achievement> achievements = PlayerProfile.Instance.data.achievements;

        // Every achievement becomes completed but unclaimed and unseen, with its value at the
        // goal, so every entry is ready to claim.
        for (int i = 0; i < achievements.Count; ++i) {
            ServiceMessages.Achievement achievement = achievements[i];
            Model.Achievement model = Lanes.Content.Achievements[achievement.id];
            achievement.completed = true;
            achievement.claimed = false;
            achievement.seen = false;
            achievement.value = Model.Achievements.GetGoal(model, Lanes.Content.Parser);
        }

        SaveProfile();
    }
    #endregion Achievements

    #region Quests

    private void DebugQuestsSkippable(ServiceMessages.Message m) {
        // Handles the QuestsNow reply. Its first string is the server's current time, so
        // timestamps are computed against the server clock.
        if (m.Type == "QuestsNow") {
            DateTime now = StringDate.DateTime(m.GetString(0));
            // Unsubscribes before the profile check, so the handler is removed even when no
            // profile is loaded.
            ClientSession.instance.OnMessage -= DebugQuestsSkippable;

            PlayerProfile profile = PlayerProfile.Instance;
            if (profile == null) return;

            //Debug profile, mark all as visible
            List<QuestProgress> quests = profile.data.quests;

            // Only the first NUM_QUESTS quests are touched.
            foreach (QuestProgress quest in quests.Take(Lanes.Content.Globals.GetInt("NUM_QUESTS"))) {
                QuestModel questModel = Lanes.Content.Quests[quest.id];
                quest.seenNextReady = false;
                // Backdates each timestamp by the quest's timeNext hours minus 5 seconds, so the
                // wait ends five seconds after the reply time. Example: with timeNext 4, timestamp
                // = now - 4h + 5s.
                quest.timestamp = StringDate.String(now - TimeSpan.FromHours(questModel.timeNext) + TimeSpan.FromSeconds(5));
            }

            SaveProfile();
        }
    }

    private void DebugQuestsClaimableSkippable(ServiceMessages.Message m) {
        if (m.Type == "QuestsNow") {
            DateTime now = StringDate.DateTime(m.GetString(0));
            ClientSession.instance.OnMessage -= DebugQuestsClaimableSkippable;

            PlayerProfile profile = PlayerProfile.Instance;
            if (profile == null) return;

            //Debug profile, mark all as visible and claimable
            List<QuestProgress> quests = profile.data.quests;

            // Same timing as the ready handler. Each quest is also unlocked and has every stage
            // completed.
            foreach (QuestProgress quest in quests.Take(Lanes.Content.Globals.GetInt("NUM_QUESTS"))) {
                QuestModel questModel = Lanes.Content.Quests[quest.id];
                quest.timestamp = StringDate.String(now - TimeSpan.FromHours(questModel.timeNext) + TimeSpan.FromSeconds(5));
                quest.locked = false;
                quest.seenNextReady = false;

                // Marks every stage complete.
                foreach (QuestStage stage in quest.stages) {
                    stage.completed = true;
                }
            }

            SaveProfile();
        }
    }

    private void DebugQuestsNextReady(ServiceMessages.Message m) {
        if (m.Type == "QuestsNow") {
            DateTime now = StringDate.DateTime(m.GetString(0));
            ClientSession.instance.OnMessage -= DebugQuestsNextReady;

            PlayerProfile profile = PlayerProfile.Instance;
            if (profile == null) return;

            //Debug profile, mark all as locked
            List<QuestProgress> quests = profile.data.quests;

            // Same timing and completed stages as the claimable variant, but each quest is set
            // locked instead of unlocked.
            foreach (QuestProgress quest in quests.Take(Lanes.Content.Globals.GetInt("NUM_QUESTS"))) {
                QuestModel questModel = Lanes.Content.Quests[quest.id];
                quest.timestamp = StringDate.String(now - TimeSpan.FromHours(questModel.timeNext) + TimeSpan.FromSeconds(5));
                quest.locked = true;
                quest.seenNextReady = false;

                foreach (QuestStage stage in quest.stages) {
                    stage.completed = true;
                }
            }

            SaveProfile();
        }
    }

    [DisplayName("All claimable")]
    [Category("Profile.Quests")]
    public void SetDebugQuestsClaimable() {
        // Runs without a server round trip and without a null check, so a profile must be loaded.
        // It only completes stages and does not touch timestamps.
        PlayerProfile profile = PlayerProfile.Instance;

        //Debug profile, mark all as claimable
        List<QuestProgress> quests = profile.data.quests;

        foreach (QuestProgress quest in quests.Take(Lanes.Content.Globals.GetInt("NUM_QUESTS"))) {
            foreach (QuestStage stage in quest.stages) {
                stage.completed = true;
            }
        }

        SaveProfile();
    }

    [Category("Profile.Quests")]
    [DisplayName("3 complete")]
    public void SetQuest3complete()
    {
        PlayerProfile profile = PlayerProfile.Instance;
        if (profile == null) return;

        //Debug profile, quest 3
        List<QuestProgress> quests = profile.data.quests;

        // Needs at least three quests. The third one's stages are replaced by a single completed
        // stage.
        var quest = quests[2];
        quest.stages = new List<QuestStage>();
        quest.stages.Add(new QuestStage());
        quest.stages[0].completed = true;
        quest.seenNextReady = false;

        SaveProfile();
    }

    [DisplayName("All next ready")]
    [Category("Profile.Quests")]
    public void SetDebugQuestsNextReady() {
        // The handler is attached before the request goes out, and it removes itself when the
        // QuestsNow reply arrives.
        ClientSession.instance.OnMessage += DebugQuestsNextReady;
        ClientSession.instance.Send("QuestsNow");
    }

    [Category("Profile.Quests")]
    [DisplayName("All ready")]
    public void SetDebugQuestsSkippable() {
        // Same request pattern as SetDebugQuestsNextReady, answered by DebugQuestsSkippable.
        ClientSession.instance.OnMessage += DebugQuestsSkippable;
        ClientSession.instance.Send("QuestsNow");
    }

    [DisplayName("All claimable & ready")]
    [Category("Profile.Quests")]
    public void SetDebugQuestsClaimableSkippable() {
        // Same request pattern, answered by DebugQuestsClaimableSkippable.
        ClientSession.instance.OnMessage += DebugQuestsClaimableSkippable;
        ClientSession.instance.Send("QuestsNow");
    }

    /// <summary>
    /// Quest id that DebugSetApply passes to CreateQuest.
    /// </summary>
    [Sort(200)]
    [DisplayName("Id")]
    [Category("Profile.Quests.Set")]
    public string QuestSetId { get; set; }

    /// <summary>
    /// Index into profile.data.quests that DebugSetApply replaces. The list must reach that index.
    /// </summary>
    [Sort(300)]
    [NumberRange(0, 5)]
    [DisplayName("Slot")]
    [Category("Profile.Quests.Set")]
    public int QuestSetSlot { get; set; }

    [Sort(1000)]
    [Category("Profile.Quests.Set")]
    [DisplayName("Set")]
    public void DebugSetApply()
    {
        PlayerProfile profile = PlayerProfile.Instance;
        if (profile == null) return;

        // Each call builds a new Random with a time-based seed, so repeated presses can build
        // different quests from the same id.
        var quest = Model.Quests.CreateQuest(
            Lanes.Content.Parser,
            QuestSetId,
            profile.data,
            new System.Random()
        );
        // A null result leaves the slot as it was and is only logged.
        if (quest != null)
        {
            profile.data.quests[QuestSetSlot] = quest;
            SaveProfile();
        }
        else
        {
            UnityEngine.Debug.LogError("Couldn't create quest " + QuestSetId + "!");
        }
    }

    #endregion Quests

    #region Achievements

    [DisplayName("Debug")]
    [Category("Profile.Achievements")]
    public void SetDebugAchievements() {
        DebugAchievements();
    }

    [DisplayName("All claimable")]
    [Category("Profile.Achievements")]
    public void SetAchievementsClaimable() {
        DebugAchievementsClaimable();
    }

    #endregion Achievements

    #region Clan quest

    [Sort(0)]
    [Category("Clan quest")]
    [DisplayName("id")]
    public string ClanQuestId { get; set; }

    [Sort(1)]
    [Category("Clan quest")]
    [DisplayName("health (0=def)")]
    public float bossHealth { get; set; }

    [Sort(100)]
    [Category("Clan quest")]
    [DisplayName("Apply")]
    public void ClanQuestApply()
    {
        ClanQuestProgress quest = PlayerProfile.Instance.data.clanQuest;
        // An empty id keeps the current quest id.
        quest.id = !string.IsNullOrEmpty(ClanQuestId) ? ClanQuestId : quest.id;
        float baseHealth = Lanes.Content.BossFights[quest.id].bossBaseHp;
        Clan clan = ClanManager.Instance.clan;
        // Maximum boss health is recomputed from the boss's base HP and the clan's member count.
        quest.bossHealthMax = Clans.GetBossHealth(baseHealth, clan.members.Count, Lanes.Content.Parser);
        // Current health changes only when a value above 0 was entered, which is what the "0=def"
        // label means.
        if (bossHealth > 0) quest.bossHealth = bossHealth;
        // Restarts the level at server now with the repeat count at zero.
        quest.levelStarted = CurrentServerTime.Instance.now();
        quest.repeat = 0;

        // reset cheats
        ClanQuestId = string.Empty;
        bossHealth = 0;

        // Copies id, health and repeat onto the clan's own quest object when it exists, so the
        // clan's quest and the profile's quest agree before the server is told.
        if (ClanManager.Instance && ClanManager.Instance.clan != null && ClanManager.Instance.clan.clanQuest != null)
        {
            // sync on local clan
            ClanQuestProgress localQuest = ClanManager.Instance.clan.clanQuest;
            localQuest.id = quest.id;
            localQuest.bossHealth = quest.bossHealth;
            localQuest.repeat = quest.repeat;
        }

        // Saves before notifying, so the profile is already written when the dev cheat message is
        // sent.
        SaveProfile();

        // notify server
        ClientSession.instance.Send("Clan_DEV_CHEAT_BOSS_MISSION");
    }
    #endregion Clan quest

    #region Clan quest progress

    [DisplayName("Start")]
    [Category("Clan quest progress")]
    [Sort(0)]
    public void ClanQuestStart()
    {
        // Acts only when the clan quest has not started yet. The start moves to 10 seconds after
        // server now.
        ClanQuestProgress quest = (ClanManager.Instance.clan == null) ? null : ClanManager.Instance.clan.clanQuest;
        if (quest != null && CurrentServerTime.Instance.now() < quest.started)
        {
            quest.started = CurrentServerTime.Instance.now().AddSeconds(10);
            // Pushes the change through ClanQuestProgressApply, which also applies any pending
            // bossDamage.
            ClanQuestProgressApply();
        }
    }

    [DisplayName("Finish")]
    [Category("Clan quest progress")]
    [Sort(1)]
    public void ClanQuestFinish()
    {
        ClanQuestProgress quest = (ClanManager.Instance.clan == null) ? null : ClanManager.Instance.clan.clanQuest;
        // Acts only while the quest has not finished. The end moves to 10 seconds after server now
        // and is applied the same way.
        if (quest != null && CurrentServerTime.Instance.now() < quest.finished)
        {
            quest.finished = CurrentServerTime.Instance.now().AddSeconds(10);
            ClanQuestProgressApply();
        }
    }

    [Sort(2)]
    [Category("Clan quest progress")]
    [DisplayName("Reset")]
    public void ClanQuestReset() {
        if (ClanManager.Instance.clan != null)
        {
            // Clears the clan's quest. ClanQuestProgressApply then sets the profile copy to null,
            // because the clan quest is now null.
            ClanManager.Instance.clan.clanQuest = null;
            ClanQuestProgressApply();

            // force sync
            ClientSession.instance.Send("ClanLoadPlayer", ClanManager.Instance.clan.info.id);
        }
    }

    [Sort(3)]
    [Category("Clan quest progress")]
    [DisplayName("Reset Check")]
    public void ClanQuestResetLastCheck()
    {
        // Sets the last check time to the earliest DateTime and saves.
        PlayerProfile.Instance.data.clanQuestLastCheck = DateTime.MinValue;
        SaveProfile();
    }


    /// <summary>
    /// Damage to apply on the next ClanQuestProgressApply, which clears it back to zero.
    /// </summary>
    [Sort(10)]
    [Category("Clan quest progress")]
    [DisplayName("Damage")]
    public float bossDamage { get; set; }

    [Sort(100)]
    [Category("Clan quest progress")]
    [DisplayName("Apply")]
    public void ClanQuestProgressApply()
    {
        // Does nothing when the player has no clan.
        if (ClanManager.Instance.clan != null)
        {
            if (ClanManager.Instance.clan.clanQuest != null)
            {
                ClanQuestProgress quest = ClanManager.Instance.clan.clanQuest;
                // Health is floored at zero. Example: health 100 with damage 150 gives 0.
                quest.bossHealth = Math.Max(quest.bossHealth - bossDamage, 0);
                bossDamage = 0;

                // The profile's clanQuest is set from the clan's quest after the damage is
                // applied.
                PlayerProfile.Instance.data.clanQuest = quest.Copy();
            }
            else
            {
                PlayerProfile.Instance.data.clanQuest = null;
            }

            SaveProfile();

            // Saves and then tells the server about the quest update.
            ClientSession.instance.Send("Clan_DEV_CHEAT_CLAN_QUEST_UPDATE");
        }
    }
    #endregion Clan quest progress

    #region Clan box progress

    [DisplayName("Open")]
    [Category("Clan box")]
    [Sort(0)]
    public void ClanBoxOpen()
    {
        // Acts only before the box has opened. The open time moves to 10 seconds after server now.
        ClanBox box = (ClanManager.Instance.clan == null) ? null : ClanManager.Instance.clan.clanBox;
        if (box != null && CurrentServerTime.Instance.now() < box.started)
        {
            box.started = CurrentServerTime.Instance.now().AddSeconds(10);
            // ClanBoxUpdateApply also adds any amount entered in AddSkulls.
            ClanBoxUpdateApply();
        }
    }

    [Category("Clan box")]
    [DisplayName("Close")]
    [Sort(1)]
    public void ClanBoxClose()
    {
        ClanBox box = (ClanManager.Instance.clan == null) ? null : ClanManager.Instance.clan.clanBox;
        // Acts only before the box has closed. The close time moves to 10 seconds after server
        // now.
        if (box != null && CurrentServerTime.Instance.now() < box.finished)
        {
            box.finished = CurrentServerTime.Instance.now().AddSeconds(10);
            ClanBoxUpdateApply();
        }
    }

    [Sort(2)]
    [Category("Clan box")]
    [DisplayName("ResetBox")]
    public void ClanBoxReset()
    {
        if (ClanManager.Instance.clan != null)
        {
            // Clears both the clan's box and the profile's box. Apply then finds no clan box and
            // saves the empty state.
            ClanManager.Instance.clan.clanBox = null;
            PlayerProfile.Instance.data.clanBox = null;
            ClanBoxUpdateApply();
        }
    }

    [Sort(3)]
    [Category("Clan box")]
    [DisplayName("ResetCheck")]
    public void ClanBoxResetCheck()
    {
        // Sets the last check time to the earliest DateTime and the last skull count to zero, then
        // saves.
        PlayerProfile.Instance.data.clanBoxLastCheck = DateTime.MinValue;
        PlayerProfile.Instance.data.clanBoxLastSkulls = 0;
        SaveProfile();
    }

    [Sort(4)]
    [Category("Clan box")]
    [DisplayName("ResetClaim")]
    public void ClanBoxResetClaim()
    {
        // Sets the last claim time to the earliest DateTime and saves.
        PlayerProfile.Instance.data.clanBoxLastClaim = DateTime.MinValue;
        SaveProfile();
    }

    /// <summary>
    /// Skulls that ClanBoxUpdateApply adds to the clan box.
    /// </summary>
    [Sort(10)]
    [Category("Clan box")]
    [DisplayName("AddSkulls")]
    public int clanBoxSkulls { get; set; }

    [Sort(100)]
    [Category("Clan box")]
    [DisplayName("Apply")]
    public void ClanBoxUpdateApply()
    {
        if (ClanManager.Instance.clan != null && ClanManager.Instance.clan.clanBox != null)
        {
            ClanBox clanBox = ClanManager.Instance.clan.clanBox;
            // The clan's box keeps the running total.
            clanBox.skulls += clanBoxSkulls;
            PlayerProfile.Instance.data.clanBox = clanBox.Copy();
            // The profile's box is built from the clan box, but its skulls field is then set to
            // only the added amount. Example: clan box 40 plus 11 gives 51 on the clan and 11 in
            // the profile.
            PlayerProfile.Instance.data.clanBox.skulls = clanBoxSkulls;
        }
        else
        {
            PlayerProfile.Instance.data.clanBox = null;
        }

        SaveProfile();

        // Saves, tells the server about the box update and broadcasts CLAN_BOX_REFRESH.
        ClientSession.instance.Send("Clan_DEV_CHEAT_CLAN_BOX_UPDATE");

        Messenger.Broadcast(MessengerEventsEnum.CLAN_BOX_REFRESH);
    }
    #endregion Clan box progress

    #region Gacha
    [Sort(1)]
    [Category("Profile.Gacha")]
    public void AddGacha1()
    {
        AddGacha(1);
    }

    [Category("Profile.Gacha")]
    [Sort(3)]
    public void AddGacha10() {
        AddGacha(10);
    }

    [Sort(5)]
    [Category("Profile.Gacha")]
    public void AddGacha100()
    {
        AddGacha(100);
    }

    [Sort(7)]
    [Category("Profile.Gacha")]
    public void FreeBoxReady()
    {
        PlayerProfile profile = PlayerProfile.Instance;
        // Sets the last free gacha time to the earliest DateTime and saves.
        profile.data.last_free_gacha = DateTime.MinValue;
        SaveProfile();
    }

    [Sort(8)]
    [Category("Profile.Gacha")]
    public void OpenAll()
    {
        PlayerProfile profile = PlayerProfile.Instance;
        if (profile == null) return;

        // Creates a temporary object with an OpenAllGatchas component. It is set to destroy itself
        // when done and to expect one throw per stored box.
        var openAll = new UnityEngine.GameObject("DEBUG-OpenAll").AddMissingComponent<OpenAllGatchas>();
        openAll.destroyWhenDone = true;
        openAll.bClicked = true;
        openAll.throws = profile.data.gachas.Count;
        // Asks the server to throw as many boxes as the profile currently holds.
        var msg = ServiceMessages.Message.Create("GachaThrow", profile.data.gachas.Count);
        ClientSession.instance.Send(msg);
    }

    private void AddGacha(int n)
    {
        PlayerProfile profile = PlayerProfile.Instance;
        if (profile == null) return;

        // One Random per call, seeded from the clock, draws every box in this batch.
        System.Random rand = new System.Random();
        for (int i = 0; i < n; ++i)
        {
            var gacha = new ServiceMessages.Gacha();
            // Picks uniformly among all box types except the one with id Guaranteed. The filtered
            // sequence is counted and indexed again on each pass.
            var boxes = Lanes.Content.Boxes.Values.Where(b => b.id != "Guaranteed");
            gacha.type = boxes.ElementAt(rand.Next(boxes.Count())).id;
            profile.data.gachas.Add(gacha);
        }
        SaveProfile();
    }

    [Sort(9)]
    [Category("Profile.Gacha")]
    public void AddTrainingBox()
    {
        PlayerProfile profile = PlayerProfile.Instance;
        if (profile == null) return;

        var gacha = new ServiceMessages.Gacha();
        // Adds one fixed training box with guaranteed_id 2 and saves.
        gacha.type = "BoxTraining";
        gacha.guaranteed_id = 2;

        profile.data.gachas.Add(gacha);
        SaveProfile();
    }

    [Sort(10)]
    [Category("Profile.Gacha")]
    public void RewardBoxReset()
    {
        if (PlayerProfile.Instance != null && PlayerProfile.Instance.data != null)
        {
            // Resets the accumulated score box counter, score and start time. This action does not
            // save.
            PlayerProfile.Instance.data.accumulatedScore.last_box = 0;
            PlayerProfile.Instance.data.accumulatedScore.score = 0;
            PlayerProfile.Instance.data.accumulatedScore.started = DateTime.MinValue;
        }
    }

    [Sort(11)]
    [Category("Profile.Gacha")]
    public void GuaranteedBoxNow()
    {
        if (PlayerProfile.Instance != null && PlayerProfile.Instance.data != null)
        {
            // Uses the device's UTC clock, not server time. The start is set to 24 hours minus 30
            // seconds ago, so a 24-hour wait would end 30 seconds from now.
            PlayerProfile.Instance.data.guaranteed_box.started = (DateTime.UtcNow - TimeSpan.FromSeconds(24 * 60 * 60) + TimeSpan.FromSeconds(30));
            SaveProfile();
        }
    }
    #endregion Gacha

    #region Inbox

    [Sort(10)]
    [Category("Inbox")]
    [DisplayName("Duplicate messages")]
    public void DuplicateInboxMessages()
    {
        if (InboxManager.Instance)
        {
            // Duplicates only when there are at most 64 messages, so one press at most doubles a
            // list of that size.
            if (InboxManager.Instance.Messages.msgs.Count <= 64)
            {
                int time_offset_ms = 0;

                // Copies every message. The lambda bumps time_offset_ms as ToArray enumerates, so
                // each copy's UTC timestamp is one millisecond after the previous copy's.
                ClanInboxMessage[] arr = InboxManager.Instance.Messages.msgs.Select(m =>
                {
                    ClanInboxMessage mc = m.Copy();
                    mc.timestamp = StringDate.DBTimestampFromDateTime(DateTime.UtcNow + TimeSpan.FromMilliseconds(time_offset_ms));
                    time_offset_ms++;
                    return mc;
                }).ToArray();

                InboxManager.Instance.Messages.msgs.AddRange(arr);

                // Force UI Refresh    MessengerEventsEnum.INBOX_RELOAD                               LobbyGameController::OnInboxLoadUpdate
                Messenger.Broadcast(MessengerEventsEnum.INBOX_UPDATE);
                Messenger.Broadcast(MessengerEventsEnum.INBOX_RELOAD);
            }
            else
            {
                Debug.LogError("[CHEAT: DuplicateInboxMessages] InboxManager.Instance.Messages.msgs.Count > 256. Duplicating this many messages could be dangerous");
            }
        }
    }
    #endregion

    #region Gems Subscription
    [DisplayName("Delivery Now")]
    [Sort(10)]
    [Category("GemsSubscription")]
    public void DeliveryNow()
    {
        var profile = PlayerProfile.Instance.data;
        // Makes the next subscription delivery due at server now, then saves.
        profile.gems_subscription.next_delivery = CurrentServerTime.Instance.now();
        SaveProfile();
    }

    [Sort(10)]
    [Category("GemsSubscription")]
    [DisplayName("Expire Now")]
    public void ExpireNow()
    {
        var profile = PlayerProfile.Instance.data;
        // Sets the subscription's expiry to server now, then saves.
        profile.gems_subscription.expiration = CurrentServerTime.Instance.now();
        SaveProfile();
    }

    [Sort(11)]
    [Category("GemsSubscription")]
    [DisplayName("Expire in 1 Minute")]
    public void ExpireInMinute()
    {
        var profile = PlayerProfile.Instance.data;
        // Sets expiry one minute after server now.
        profile.gems_subscription.expiration = CurrentServerTime.Instance.now().AddMinutes(1);
        SaveProfile();
    }
    #endregion

    #region EloParticle
    [DisplayName("Add26")]
    [Sort(10)]
    [Category("EloParticle")]
    public void Add26()
    {
        var profile = PlayerProfile.Instance.data;
        // Records the old Elo on RankController before changing it, so added_elo = new - old.
        // Example: 1000 becomes 1026 with added_elo 26.
        RankController.Instance.elo = profile.pub.elo;
        profile.pub.elo = profile.pub.elo + 26;
        RankController.Instance.added_elo = profile.pub.elo - RankController.Instance.elo;
        // Validates rank against the new Elo before saving.
        Model.Rank.Validate(profile, Lanes.Content.Parser);
        SaveProfile();
    }

    [DisplayName("Subs20")]
    [Sort(10)]
    [Category("EloParticle")]
    public void Subsract20 ()
    {
        var profile = PlayerProfile.Instance.data;
        // Same pattern as Add26 with a negative change. Example: 1000 becomes 980 with added_elo
        // -20.
        RankController.Instance.elo = profile.pub.elo;
        profile.pub.elo = profile.pub.elo - 20;
        RankController.Instance.added_elo = profile.pub.elo - RankController.Instance.elo;
        Model.Rank.Validate(profile, Lanes.Content.Parser);
        SaveProfile();
    }

    [DisplayName("Rankforce")]
    [Category("EloParticle")]
    [Sort(10)]
    public void ForceRank()
    {
        // Sets added_rank on RankController to 1 and saves.
        RankController.Instance.added_rank = 1;
        SaveProfile();
    }


    #endregion

    #region SkullBox

    [Category("SkullBox")]
    [DisplayName("Skulls")]
    [Sort(9)]
    public int Skulls
    {
        get 
        {
            PlayerProfile profile = PlayerProfile.Instance;
            // Returns 0 without a profile. The setter checks for loaded data and does not save.
            if (profile == null) return 0;
            return profile.data.skull_box.skulls;  
        }
        set
        {
            PlayerProfile profile = PlayerProfile.Instance;
            if (profile && profile.data != null)
            {
                profile.data.skull_box.skulls = value;
            }
        }
    }

    [Sort(10)]
    [Category("SkullBox")]
    [DisplayName("Add 11 Skulls")]
    public void Add_11_Skulls() 
    {
        var profile = PlayerProfile.Instance.data;
        // Adds 11 skulls and saves, then tells SkullBoxController how many were earned. The
        // notification makes the panel re-read Skulls.
        profile.skull_box.skulls = profile.skull_box.skulls + 11;
        SaveProfile();
        SkullBoxController.Instance.skulls_earnt = 11;
        OnPropertyChanged("Skulls");
    }

    [Category("SkullBox")]
    [DisplayName("Expire now")]
    [Sort(11)]
    public void ExperiNow()
    {
        var profile = PlayerProfile.Instance.data;
        // Uses device UTC, not server time: expiry is set 60 seconds ahead.
        profile.skull_box.expiration = DateTime.UtcNow.AddSeconds(60);
        SaveProfile();
    }

    #endregion

    #region Slot Box

    [Sort(10)]
    [Category("Slot Box")]
    [DisplayName("New Box")]
    public void NewBox()
    {
        var profile = PlayerProfile.Instance.data;
        // Adds a box through SlotBoxes and saves.
        Model.SlotBoxes.AddNewBox(profile, Lanes.Content.Parser);
        SaveProfile();

        // After the new box is added, add_box is set from AnyBoxFree.
        SlotBoxesController.Instance.add_box = SlotBoxesController.Instance.AnyBoxFree();
    }

    [Sort(10)]
    [Category("Slot Box")]
    [DisplayName("Reset Slot full popup")]
    public void ResetPopupFullslot()
    {
        var profile = PlayerProfile.Instance.data;
          // Clears the flag for the slots-full info popup and saves.
          profile.slot_boxes.info_full_shown = false;
          SaveProfile();
    }

    [Sort(11)]
    [Category("Slot Box")]
    [DisplayName("Timer 20 minutes")]
    public void FirstBoxTimer20Mins()
    {
        var profile = PlayerProfile.Instance.data;
        // A first slot with id -1 is skipped. Any other first slot gets a countdown 20 minutes
        // after server now.
        if (profile.slot_boxes.boxes[0].id != -1)
        {
          profile.slot_boxes.boxes[0].countdown =
              CurrentServerTime.Instance.now().AddMinutes(20.0);

          SaveProfile();
        }
    }

    #endregion

    #region Unit
    [Sort(1000)]
    [Category("Profile.Unit")]
    [DisplayName("Save Profile")]
    public void UnitApply() {
        // Saves after editing the unit fields below, whose setters change only the profile in
        // memory.
        SaveProfile();
    }

    [Category("Profile.Unit")]
    [Sort(0)]
    [DisplayName("Select")]
    public Unit UnitSelect { get { return unitSelect; } set { unitSelect = value; OnPropertyChanged("UnitSelect"); } }

    [Category("Profile.Unit")]
    [Sort(10)]
    [NumberRange(0, 10)]
    [DisplayName("Level")]
    public int UnitLevel {
        get {
            PlayerProfile profile = PlayerProfile.Instance;
            // Finds the selected unit by enum name. Any exception, including the null from Find
            // when no unit matches, is caught and logged, and the getter returns -1.
            try { return profile.data.units.Find(unit => unit.name == UnitSelect.ToString()).level; }
            catch (Exception e) {
                Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", UnitSelect.ToString(), e.Message));
                return -1;
            }
        }

        set {
            PlayerProfile profile = PlayerProfile.Instance;
            // Writes the level without saving. On failure it only logs, and the value is dropped.
            try { profile.data.units.Find(unit => unit.name == UnitSelect.ToString()).level = value; }
            catch (Exception e) { Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", UnitSelect.ToString(), e.Message)); }
        }
    }

    [NumberRange(0, 10)]
    [Sort(20)]
    [Category("Profile.Unit")]
    [DisplayName("Powerup Level")]
    public int UnitPowerLevel
    {
        get
        {
            PlayerProfile profile = PlayerProfile.Instance;
            // Same lookup as UnitLevel, returning power_level. Failures return -1.
            try { return profile.data.units.Find(unit => unit.name == UnitSelect.ToString()).power_level; }
            catch (Exception e)
            {
                Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", UnitSelect.ToString(), e.Message));
                return -1;
            }
        }

        set
        {
            PlayerProfile profile = PlayerProfile.Instance;
            try { profile.data.units.Find(unit => unit.name == UnitSelect.ToString()).power_level = value; }
            catch (Exception e) { Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", UnitSelect.ToString(), e.Message)); }
        }
    }

    [Category("Profile.Unit")]
    [Sort(20)]
    [NumberRange(0, 10)]
    [DisplayName("IsNew")]
    public bool UnitIsNew {
        get {
            PlayerProfile profile = PlayerProfile.Instance;
            // Same lookup, reading isNew. Failures return false.
            try { return profile.data.units.Find(unit => unit.name == UnitSelect.ToString()).isNew; }
            catch (Exception e) {
                Debug.LogError(string.Format("SrOptions.get_UnitIsNew ({0}) : {1}", UnitSelect.ToString(), e.Message));
                return false;
            }
        }

        set {
            PlayerProfile profile = PlayerProfile.Instance;
            try { profile.data.units.Find(unit => unit.name == UnitSelect.ToString()).isNew = value; }
            catch (Exception e) { Debug.LogError(string.Format("SrOptions.set_UnitIsNew ({0}) : {1}", UnitSelect.ToString(), e.Message)); }
        }
    }

    [Category("Profile.Unit")]
    [DisplayName("Skin")]
    [Sort(100)]
    public string UnitSkin
    {
        get
        {
            PlayerProfile profile = PlayerProfile.Instance;
            // Same lookup, reading the skin name. Failures return an empty string.
            try { return profile.data.units.Find(unit => unit.name == UnitSelect.ToString()).skin; }
            catch (Exception e)
            {
                Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", UnitSelect.ToString(), e.Message));
                return string.Empty;
            }
        }

        set
        {
            PlayerProfile profile = PlayerProfile.Instance;
            try { profile.data.units.Find(unit => unit.name == UnitSelect.ToString()).skin = value; }
            catch (Exception e) { Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", UnitSelect.ToString(), e.Message)); }
        }
    }

    [Sort(1000)]
    [Category("Profile.Unit")]
    [DisplayName("Sponsored Timer")]
    public void sponsoredTimer()
    {
        // Gets the server's time first, so the sponsored start is computed against the server
        // clock.
        ClientSession.instance.OnMessage += sponsoredTimerChange;
        ClientSession.instance.Send("QuestsNow");
    }

    private void sponsoredTimerChange(ServiceMessages.Message m)
    {
        if(m.Type == "QuestsNow")
        {
            DateTime now = StringDate.DateTime(m.GetString(0));
            // Unsubscribes on the first QuestsNow reply, before the profile check.
            ClientSession.instance.OnMessage -= sponsoredTimerChange;

            PlayerProfile profile = PlayerProfile.Instance;
            if (profile == null) return;

            double dur = Lanes.Content.Globals.GetInt("SPONSORED_DURATION");
            // Backdates the start by SPONSORED_DURATION seconds minus 30, so the sponsored period
            // ends 30 seconds after the reply time. Example: with 3600, started = now - 3600s +
            // 30s.
            profile.data.sponsored.started = (now - TimeSpan.FromSeconds(dur) + TimeSpan.FromSeconds(30));

            SaveProfile();
        }
    }
    #endregion

    #region Totem_Unit
    [Category("Profile.Totem_Unit")]
    [DisplayName("Save Profile")]
    [Sort(1000)]
    public void TotemApply()
    {
        // Saves after editing the totem fields, whose setters change only the profile in memory.
        SaveProfile();
    }

    [Category("Profile.Totem_Unit")]
    [DisplayName("Select")]
    [Sort(0)]
    public TotemUnit TotemUnitSelect { get { return totemUnitSelect; } set { totemUnitSelect = value; OnPropertyChanged("UnitSelect"); } }

    [Category("Profile.Totem_Unit")]
    [NumberRange(0, 10)]
    [Sort(10)]
    [DisplayName("Level")]
    public int TotemUnitLevel
    {
        get
        {
            PlayerProfile profile = PlayerProfile.Instance;
            // Looks up totem_units by the selected enum name. Any failure is logged, and the
            // getter returns -1.
            try { return profile.data.totem_units.Find(unit => unit.name == TotemUnitSelect.ToString()).level; }
            catch (Exception e)
            {
                Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", TotemUnitSelect.ToString(), e.Message));
                return -1;
            }
        }

        set
        {
            PlayerProfile profile = PlayerProfile.Instance;
            try { profile.data.totem_units.Find(unit => unit.name == TotemUnitSelect.ToString()).level = value; }
            catch (Exception e) { Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", TotemUnitSelect.ToString(), e.Message)); }
        }
    }

    [NumberRange(0, 10)]
    [Sort(20)]
    [Category("Profile.Totem_Unit")]
    [DisplayName("Powerup Level")]
    public int TotemUnitPowerLevel
    {
        get
        {
            PlayerProfile profile = PlayerProfile.Instance;
            // Same lookup as TotemUnitLevel, reading power_level. Failures return -1.
            try { return profile.data.totem_units.Find(unit => unit.name == TotemUnitSelect.ToString()).power_level; }
            catch (Exception e)
            {
                Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", TotemUnitSelect.ToString(), e.Message));
                return -1;
            }
        }

        set
        {
            PlayerProfile profile = PlayerProfile.Instance;
            try { profile.data.totem_units.Find(unit => unit.name == TotemUnitSelect.ToString()).power_level = value; }
            catch (Exception e) { Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", TotemUnitSelect.ToString(), e.Message)); }
        }
    }

    [Category("Profile.Totem_Unit")]
    [Sort(100)]
    [DisplayName("Skin")]
    public string TotemUnitSkin
    {
        get
        {
            PlayerProfile profile = PlayerProfile.Instance;
            // Same lookup, reading skin. Failures return an empty string.
            try { return profile.data.totem_units.Find(unit => unit.name == TotemUnitSelect.ToString()).skin; }
            catch (Exception e)
            {
                Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", TotemUnitSelect.ToString(), e.Message));
                return string.Empty;
            }
        }

        set
        {
            PlayerProfile profile = PlayerProfile.Instance;
            try { profile.data.totem_units.Find(unit => unit.name == TotemUnitSelect.ToString()).skin = value; }
            catch (Exception e) { Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", TotemUnitSelect.ToString(), e.Message)); }
        }
    }

    #endregion

    #region Tutorial
    [Sort(0)]
    [Category("Tutorial")]
    public bool TutorialEnabled
    {
        // Stored in PlayerPrefs as the strings of bool.TrueString and bool.FalseString. When
        // nothing is stored yet, the default is Tutorial.DefaultEnabledState.
        get { return PlayerPrefs.GetString("tutorial", Tutorial.DefaultEnabledState) == bool.TrueString; }
        set
        {
            PlayerPrefs.SetString("tutorial", value ? bool.TrueString : bool.FalseString);

            // Enabling hides the debug panel and shows it again. Disabling only stores the value.
            if (value)
            {
                SRDebug.Instance.HideDebugPanel();
                SRDebug.Instance.ShowDebugPanel(true);
            }
        }
    }

    private bool TutorialGet(string tutorial)
    {
        // Returns false when no tutorial object exists in the scene.
        if (Tutorial.Instance == null)
        {
            return false;
        }

        return Tutorial.Instance.IsTutorialCompleted(tutorial);
    }

    private void TutorialSet(string tutorial, bool value)
    {
        // Logs an error and stores nothing when no tutorial object exists.
        if (Tutorial.Instance == null)
        {
            Debug.LogError("Tutorial Object not found. Please be sure to have an enabled tutorial object in the scene.");
            return;
        }

        Tutorial.Instance.SetTutorialCompleted(tutorial, value);
        // Sends ProfileFlush after every change to a completion flag.
        ClientSession.instance.Send("ProfileFlush");
    }

    [Category("TutorialCompleted")]
    [Sort(0)]
    public bool FirstBattle
    {
        // Each property below reads and writes the completion flag whose name is passed to
        // TutorialGet and TutorialSet.
        get { return TutorialGet("FirstBattle"); }
        set { TutorialSet("FirstBattle", value); }
    }

    [Category("TutorialCompleted")]
    [Sort(5)]
    public bool AfterFirstBattle
    {
        get { return TutorialGet("AfterFirstBattle"); }
        set { TutorialSet("AfterFirstBattle", value); }
    }

    [Category("TutorialCompleted")]
    [Sort(10)]
    public bool SecondBattle
    {
        get { return TutorialGet("SecondBattle"); }
        set { TutorialSet("SecondBattle", value); }
    }

    [Category("TutorialCompleted")]
    [Sort(15)]
    public bool AfterSecondBattle
    {
        get { return TutorialGet("AfterSecondBattle"); }
        set { TutorialSet("AfterSecondBattle", value); }
    }

    [Category("TutorialCompleted")]
    [Sort(20)]
    public bool ThirdBattle
    {
        get { return TutorialGet("ThirdBattle"); }
        set { TutorialSet("ThirdBattle", value); }
    }

    [Category("TutorialCompleted")]
    [Sort(25)]
    public bool AfterThirdBattle
    {
        get { return TutorialGet("AfterThirdBattle"); }
        set { TutorialSet("AfterThirdBattle", value); }
    }

    [Category("TutorialCompleted")]
    [Sort(30)]
    public bool FourthBattle
    {
        get { return TutorialGet("FourthBattle"); }
        set { TutorialSet("FourthBattle", value); }
    }

    [Category("TutorialCompleted")]
    [Sort(50)]
    public bool CongratsEndTutorial
    {
        get { return TutorialGet("CongratsEndTutorial"); }
        set { TutorialSet("CongratsEndTutorial", value); }
    }

    [Category("TutorialCompleted")]
    [Sort(100)]
    public bool ShowAltar
    {
        get { return TutorialGet("ShowAltar"); }
        set { TutorialSet("ShowAltar", value); }
    }

    [Category("TutorialCompleted")]
    [Sort(105)]
    public bool ShowCollectionVideo
    {
        get { return TutorialGet("ShowCollectionVideo"); }
        set { TutorialSet("ShowCollectionVideo", value); }
    }
    #endregion

    [Category("Settings")]
    public QualityManager.QualityLevel QualityLevel { get { return QualityManager.GetQualityLevel(); } set { QualityManager.SetQualityLevel(value); } }

    [Category("Settings")]
    public void AutoQualityLevel() { QualityManager.AutoQualityLevel(); }

    #region Debug
    [Category("Debug")]
    public void Scenery()
    {
        ToggleObject("Scenery");
    }

    [Category("Debug")]
    public void UI_Root()
    {
        ToggleObject("UI_Root");
    }

    [Category("Debug")]
    public void PanelTiers()
    {
        ToggleObject("Panel - tiers");
    }

    /// <summary>
    /// Remembers objects once found. GameObject.Find only finds active objects, so a hidden object
    /// can be found again only through this cache.
    /// </summary>
    private Dictionary<string, UnityEngine.GameObject> toggleObjects = new Dictionary<string, UnityEngine.GameObject>();
    private void ToggleObject(string name)
    {
        // Finds the object by name, or falls back to the cache. Each successful toggle refreshes
        // the cache entry and flips the object's active state.
        UnityEngine.GameObject obj = UnityEngine.GameObject.Find(name);
        if (obj == null) toggleObjects.TryGetValue(name, out obj);
        if (obj != null)
        {
            toggleObjects[name] = obj;
            obj.SetActive(!obj.activeSelf);
        }
        else
        {
            Debug.LogError(string.Format("object {0} not found.", name));
        }
    }

    [Category("Debug")]
    public bool UnitParticles
    {
        // Defaults to on when no value is stored. 1 means on and 0 means off.
        get { return PlayerPrefs.GetInt("UnitParticles", 1) > 0; }
        set { PlayerPrefs.SetInt("UnitParticles", value ? 1 : 0); }
    }

    [Category("Debug")]
    public bool UnitsAreCubes
    {
        // Defaults to off when no value is stored.
        get { return PlayerPrefs.GetInt("UnitsAreCubes", 0) > 0; }
        set { PlayerPrefs.SetInt("UnitsAreCubes", value ? 1 : 0); }
    }

    [Category("Debug")]
    public bool TowerParticles
    {
        get { return PlayerPrefs.GetInt("TowerParticles", 1) > 0; }
        set { PlayerPrefs.SetInt("TowerParticles", value ? 1 : 0); }
    }

    [Sort(1)]
    [DisplayName("FPS Start")]
    [Category("Debug")]
    public bool SessionFPSReset
    {
        // Reports true while a counter instance exists. Setting true adds one to the scene;
        // setting false destroys the instance.
        get { return CodeStage.AdvancedFPSCounter.AFPSCounter.Instance != null; }
        set
        {
            if (value)
            {
                CodeStage.AdvancedFPSCounter.AFPSCounter.AddToScene();
            }
            else
            {
                UnityEngine.Object.Destroy(CodeStage.AdvancedFPSCounter.AFPSCounter.Instance);
            }
        }
    }
    #endregion Debug

    #region Resolution
    /// <summary>
    /// Values staged for ScreenResolutionApply. Both start at 0 until set.
    /// </summary>
    private static int resolutionWidth;
    private static int resolutionHeight;

    [Category("Resolution")]
    public int Width {
        // The getters always report the current resolution, so the edit boxes do not show staged
        // values until Apply changes the resolution.
        get { return Screen.currentResolution.width; }
        set { resolutionWidth = value; }
    }

    [Category("Resolution")]
    public int Height {
        get { return Screen.currentResolution.height; }
        set { resolutionHeight = value; }
    }

    [Category("Resolution")]
    public void ScreenResolutionApply() {
        // Applies the staged size and keeps the current fullscreen state.
        Screen.SetResolution(resolutionWidth, resolutionHeight, Screen.fullScreen);
    }
    #endregion Resolution

    #region Notification
    [Category("Notifications")]
    public void ScheduleNotification()
    {
        // Sets forceSend before scheduling the Inactive7d notification, which fires
        // UPGRADE_SOON_NUM_SECONDS seconds from now.
        NotificationClient.forceSend = true;
        NotificationClient.ScheduleNotification(NotificationClient.NotificationID.Inactive7d,
            TimeSpan.FromSeconds(UPGRADE_SOON_NUM_SECONDS));
    }

    [Category("Notifications")]
    public void CancelNotification()
    {
        // Cancels the same Inactive7d notification.
        NotificationClient.CancelNotification(NotificationClient.NotificationID.Inactive7d);
    }
    #endregion Notification

    [Category("Content")]
    public void DownloadContent()
    {
        // Passes a fixed checksum for the named content file to onChecksumUpdated. The two methods
        // below do the same for the meta content and localization files.
        ClientSession.instance.onChecksumUpdated("content.tsv.gz", "1234567890abcdef1234567890abcdef");
    }

    [Category("Content")]
    public void DownloadMetaContent()
    {
        ClientSession.instance.onChecksumUpdated("metagamecontent.tsv.gz", "1234567890abcdef1234567890abcdef");
    }

    [Category("Content")]
    public void DownloadLocalization()
    {
        ClientSession.instance.onChecksumUpdated("localization.tsv.gz", "1234567890abcdef1234567890abcdef");
    }


    #region Advertising
    [Category("Advertising")]
    public bool Vungle
    {
        get {
            try {
                // Errors from reading AdSource are logged and reported as false.
                return AdsController.AdSource == AdsController.AdSources.VUNGLE;
            }
            catch (Exception e) {
                Debug.LogError(e);
                return false;
            }
        }
        set {
            if (value) {
                // Setting the other property to false does nothing, because its setter acts only
                // on true. So only AdSource changes here, and the other property's notification
                // lets its checkbox refresh. Setting this property to false is ignored; switching
                // back means setting the other one to true.
                UnityAds = false;
                AdsController.AdSource = value ? AdsController.AdSources.VUNGLE : AdsController.AdSources.UNITY_ADS;
                OnPropertyChanged("UnityAds");
            }
        }
    }

    [Category("Advertising")]
    public bool UnityAds
    {
        get {
            try {
                return AdsController.AdSource == AdsController.AdSources.UNITY_ADS;
            }
            catch (Exception e) {
                Debug.LogError(e);
                return false;
            }
        }
        set {
            if (value) {
                // Mirrors the other advertising property: a false assignment to it is ignored,
                // then AdSource is switched.
                Vungle = false;
                AdsController.AdSource = value ? AdsController.AdSources.UNITY_ADS : AdsController.AdSources.VUNGLE;
                OnPropertyChanged("Vungle");
            }
        }
    }
    #endregion

    #region Gifts
    [Category("Gifting")]
    public void SpeedupRequest()
    {
        // Sends the speedup request and then a status request.
        ClientSession.instance.Send("GiftsSpeedupRequest");
        ClientSession.instance.Send("GiftsStatus");
    }
    #endregion

    #region System
    [Category("System")]
    public void DeleteSavedDeviceUID()
    {
        // Calls deleteDeviceUID on iOSDeviceId.
        iOSDeviceId.deleteDeviceUID();
    }

    [Category("System")]
    public void RequestPermissions()
    {
        // Broadcasts a request for the WRITE_EXTERNAL_STORAGE permission by name.
        Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_NEEDS_PERMISSION, AndroidPermission.WRITE_EXTERNAL_STORAGE.ToString());
    }
    #endregion System

    #region CloneProfile
    [DisplayName("GO")]
    [Sort(1)]
    [Category("Clone Profile")]
    public void CloneProfile()
    {
        var profile = PlayerProfile.Instance;
        if (profile != null)
        {
            // Keeps a copy of the profile data, so identity fields and Elo can be restored after
            // the loop.
            var originProfile = profile.data.Copy();
            for (int i = 0; i < CloneProfileTimes; ++i)
            {
                // Each pass writes a full profile under suffixed device id, id and username, with
                // an empty usercode.
                profile.data.device_id = originProfile.device_id + "-#" + i;
                profile.data.pub.id = originProfile.pub.id + "-#" + i;
                profile.data.pub.username = originProfile.pub.username + "-#" + i;
                profile.data.pub.usercode = string.Empty;
                // The Elo offset alternates in sign and grows by 5 per clone. (10*(i+1))/2 is
                // multiplied by -1 for even i and by +1 for odd i, so i = 0, 1, 2, 3 give -5, +10,
                // -15, +20.
                profile.data.pub.elo = originProfile.pub.elo + 10 * (i + 1) / 2 * ((i & 1) * 2 - 1);
                profile.SaveAll();
            }
            // Restores the original identity and Elo, then saves through SaveProfile, which also
            // requests the profile from the server.
            profile.data.device_id = originProfile.device_id;
            profile.data.pub.id = originProfile.pub.id;
            profile.data.pub.username = originProfile.pub.username;
            profile.data.pub.usercode = originProfile.pub.usercode;
            profile.data.pub.elo = originProfile.pub.elo;
            SaveProfile();
        }
    }

    /// <summary>
    /// Number of clones CloneProfile writes. With 0 or less, the loop does not run.
    /// </summary>
    [DisplayName("Times")]
    [Sort(0)]
    [Category("Clone Profile")]
    public int CloneProfileTimes { get; set; }
    #endregion CloneProfile

    #region FakeFriends
    [Sort(0)]
    [Category("Friends")]
    [DisplayName("AddFakeFriends")]
    public int FakeFriendsCount { get; set; }

    [Sort(1)]
    [Category("Friends")]
    [DisplayName("Apply")]
    public void AddFakeFriends()
    {
        // Only a positive count is sent. The count is then cleared and the panel hidden.
        if (FakeFriendsCount > 0)
        {
            ClientSession.instance.Send("FriendsDevCheatFakeFriends", FakeFriendsCount);
            FakeFriendsCount = 0;
            SRDebug.Instance.HideDebugPanel();
        }
    }
    #endregion

    [DisplayName("devOptions")]
    [Category("Battle Cheats")]
    [Sort(0)]
    public string DevOptions {
        get { return devOptions; }
        // Every rewrite of the cheat list goes through this setter, so each change notifies
        // listeners.
        set { devOptions = value; OnPropertyChanged("DevOptions"); }
    }

    [Sort(10)]
    [Category("Battle Cheats")]
    [DisplayName("NoShuffle")]
    public bool NoShuffle
    {
        get
        {
            string[] opts = DevOptions.Split(';');
            // Entries are compared after trimming spaces, tabs and line breaks.
            return opts.Any(s => s.Trim(new char[] { ' ', '\n', '\r', '\t' }) == "noShuffle");
        }
        set
        {
            // Turning the flag off removes every noShuffle entry and joins the rest again with
            // ';'.
            if (!value)
            {
                string[] opts = DevOptions.Split(';');
                DevOptions = opts.Where(s => s.Trim(new char[] {' ', '\n', '\r', '\t'}) != "noShuffle").ToArray().Format(string.Empty, string.Empty, ";");
            } else if (value && !NoShuffle)
            {
                if (!string.IsNullOrEmpty(DevOptions))
                {
                    DevOptions += ";noShuffle";
                }
                else
                {
                    DevOptions = "noShuffle";
                }
            }
            OnPropertyChanged("NoShuffle");
        }
    }

    [Category("Battle Cheats")]
    [DisplayName("Scene - select")]
    [Sort(12)]
    public Scene SceneEnum
    {
        // Parses the scene option's text into the enum.
        get { return (Scene)TextUtils.ParseEnum<Scene>(SceneStr); }
        set {
            if (value != Scene.UNKNOWN)
                SceneStr = value.ToString();
            OnPropertyChanged("SceneEnum");
        }
    }

    [Category("Battle Cheats")]
    [DisplayName("Scene - type")]
    [Sort(12)]
    public string SceneStr
    {
        get {
            var scene = GetDevOption("scene");
            // Empty when no scene entry is present.
            return scene == null || !scene.Item1
                    ? string.Empty
                    : scene.Item2;
        }
        set {
            // Replaces or adds a scene:value entry through SetDevOption.
            SetDevOption("scene", value);
            OnPropertyChanged("SceneStr");
        }
    }

    private InGame.Utils.Tuple<bool, string> GetDevOption(string option, bool isBool = false)
    {
      // Value options need a ':' and capture the text after it. Flag options capture whatever
      // follows the name.
      Regex regOption = new Regex(option + (!isBool ? @"\:(.*)" : @"(.*)"));
      var customTiers = from s in DevOptions.Split(';')
      let match = regOption.Match(s.Trim(new char[] { ' ', '\n', '\r', '\t' }))
      select InGame.Utils.Tuple.Create(match.Success, match.Groups[1].Value);
      // Returns the first entry that matches, as (true, captured text). When nothing matches it
      // returns the default value, which callers check for null. Example: "scene:lava" gives
      // (true, "lava").
      return customTiers.FirstOrDefault(p => p.Item1);
    }

    /// <summary>
    /// Rewrites the list in one ordered pass. The first matching entry becomes option:value, or the
    /// bare option when value is null. Later matches and empty entries are dropped, and other
    /// entries are kept untrimmed. Example: "a;scene:x;scene:y" with scene set to lava gives
    /// "a;scene:lava".
    /// </summary>
    private void SetDevOption(string option, string value = null)
    {
      bool found = false;
      Regex regOption = new Regex(option + (value != null ? @"\:(.*)" : @"(.*)"));
      var customTiers = DevOptions.Split(';')
        .Select(s => {
          var trim = s.Trim(new char[] { ' ', '\n', '\r', '\t' });
          if (string.IsNullOrEmpty(trim)) return null;
          var match = regOption.Match(trim);
          var retVal = !match.Success ? s : (!found ? (value != null ? option + ":" + value: option) : null);
          // found is captured and changed inside the lambda. This works only because ToArray
          // enumerates the entries once and in order.
          found |= match.Success;
          return retVal;
        })
        .Where(s => !string.IsNullOrEmpty(s))
        .ToArray();

        DevOptions = customTiers.Format(string.Empty, string.Empty, ";");
        // With no match, the entry is appended, with a ';' added first only when the list is not
        // empty.
        if (!found)
        {
            if (!string.IsNullOrEmpty(DevOptions))
            {
                DevOptions += ";";
            }
            DevOptions += (value != null ? option + ":" + value : option);
        }
    }

    private void RemoveDevOption(string option, bool isBool = false)
    {
      // Drops every matching entry and every empty one. The surviving entries are trimmed before
      // being joined again.
      Regex regOption = new Regex(option + (!isBool ? @"\:(.*)" : @"(.*)"));
      var customTiers = DevOptions.Split(';')
      .Select(s => s.Trim(new char[] { ' ', '\n', '\r', '\t' }))
      .Where(s => !string.IsNullOrEmpty(s) && !regOption.Match(s).Success)
      .ToArray();

      DevOptions = customTiers.Format(string.Empty, string.Empty, ";");
    }

    [DisplayName("All Units Available")]
    [Sort(13)]
    [Category("Battle Cheats")]
    public Team Tier3Time0
    {
        get
        {
            var red = GetDevOption("red.tier3.time");
            var blue = GetDevOption("blue.tier3.time");
            // Only an entry whose value is exactly "0" counts. Red maps to YourTeam and blue to
            // EnemyTeam.
            var paramred = red != null && red.Item1 && red.Item2 == "0";
            var paramblue = blue != null && blue.Item1 && blue.Item2 == "0";
            return paramred ? (paramblue ? Team.BothTeams : Team.YourTeam) : (paramblue ? Team.EnemyTeam : Team.None);
        }
        set
        {
            Team t = value;
            // Sets each team's tier-3 time to 0 or removes its entry, following the Team mapping.
            switch(t)
            {
                case Team.None:
                    RemoveDevOption("red.tier3.time");
                    RemoveDevOption("blue.tier3.time");
                    break;
                case Team.YourTeam:
                    SetDevOption("red.tier3.time", "0");
                    RemoveDevOption("blue.tier3.time");
                    break;
                case Team.EnemyTeam:
                    SetDevOption("blue.tier3.time", "0");
                    RemoveDevOption("red.tier3.time");
                    break;
                case Team.BothTeams:
                    SetDevOption("red.tier3.time", "0");
                    SetDevOption("blue.tier3.time", "0");
                    break;
            }
            OnPropertyChanged("Tier3Time0");
        }
    }

    [Sort(13)]
    [Category("Battle Cheats")]
    [DisplayName("Full Mana")]
    public Team FullMana
    {
        get
        {
            // Full mana entries are bare flags, so they are looked up without a ':' value.
            var red = GetDevOption("red.fullMana", true);
            var blue = GetDevOption("blue.fullMana", true);
            var paramred = red != null && red.Item1;
            var paramblue = blue != null && blue.Item1;
            return paramred ? (paramblue ? Team.BothTeams : Team.YourTeam) : (paramblue ? Team.EnemyTeam : Team.None);
        }
        set
        {
            Team t = value;
            switch (t)
            {
                case Team.None:
                    RemoveDevOption("red.fullMana", true);
                    RemoveDevOption("blue.fullMana", true);
                    break;
                case Team.YourTeam:
                    // SetDevOption with no value writes the bare flag name.
                    SetDevOption("red.fullMana");
                    RemoveDevOption("blue.fullMana", true);
                    break;
                case Team.EnemyTeam:
                    SetDevOption("blue.fullMana");
                    RemoveDevOption("red.fullMana", true);
                    break;
                case Team.BothTeams:
                    SetDevOption("red.fullMana");
                    SetDevOption("blue.fullMana");
                    break;
            }
            OnPropertyChanged("FullMana");
        }
    }
}
