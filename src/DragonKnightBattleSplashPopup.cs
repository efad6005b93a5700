/*
 * Shows the splash popup that opens a dragon knight dungeon battle, and decides how that battle
 * begins when the popup closes. OnOpen closes other popups and picks a boss or room title and
 * sound. It sets up the battle for the given group, hides the battle HUD buttons, and shows the
 * speed and skip buttons according to VIP privileges. OnClose restores the HUD buttons and starts
 * the battle. If the skill tutorial still applies, the start waits until that tutorial finishes.
 * OnSkip sets m_Skip and auto-attacks instead, so the close does not start the battle a second
 * time.
 */
using DB;
using UI;
using UnityEngine;


public class DragonKnightBattleSplashPopup : Popup
{
    public class Parameter : PopupParameter
    {
        public bool isBoss;
        public long groupId;
    }

    public UITexture m_Post;
    public UILabel m_Front;
    public UILabel m_Back;
    public UIButton SkipButton;
    public DragonKnightSpeedUpButton SpeedButton;

    /// <summary>
    /// Set only by OnSkip. When true, OnClose does not start the battle, because AutoAttack has
    /// already been called.
    /// </summary>
    bool m_Skip;

    #region Public Methods

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        // Clears the popups that are open through the UI manager before the splash sets up its
        // content.
        UIManager.inst.CloseAllPopup();

        // The cast gives null if the parameter is of another type, and the next line then throws
        // when it reads isBoss.
        Parameter param = orgParam as Parameter;
        string title = param.isBoss ? Utils.XLAT("dragon_knight_start_boss_fight_title") : Utils.XLAT("dragon_knight_start_fight_title");

        if (param.isBoss)
            AudioManager.Instance.StopAndPlaySound("sfx_dragon_knight_battle_boss");
        else
            AudioManager.Instance.StopAndPlaySound("sfx_dragon_knight_battle_room");

        m_Front.text = m_Back.text = title;

		// Only the setup happens here. The battle itself is started by OnClose, by
		// OnTutorialFinished, or by AutoAttack in OnSkip.
		BattleManager.Instance.Setup(param.groupId);

        BuilderFactory.Instance.HandyBuild(m_Post, "Texture/DragonKnight/DungeonTexture/dungeon_battle_start_texture", null, true, true, string.Empty);

        VIP_Level_Info vipInfo = PlayerData.inst.hostPlayer.VIPLevelInfo;
        bool VIPActive = PlayerData.inst.hostPlayer.VIPActive;

        DragonKnightSystem.Instance.Controller.BattleHud.HideButtons();
        // The speed button needs an active VIP and either of the two speed-up privileges. The skip
        // button needs an active VIP and its own skip privilege.
        SpeedButton.gameObject.SetActive(VIPActive && (vipInfo.ContainsPrivilege("dk_dungeon_speedup_2") || vipInfo.ContainsPrivilege("dk_dungeon_speedup_4")));
        SkipButton.gameObject.SetActive(VIPActive && vipInfo.ContainsPrivilege("dk_dungeon_skip"));
        
        SpeedButton.Restore = false;
        // When the splash's speed button fires, the battle HUD's own speed button is reset, so the
        // two stay in step.
        SpeedButton.callback = () => { 
            DragonKnightSystem.Instance.Controller.BattleHud.SpeedButton.Reset(); 
        };
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);

        // Undoes the HideButtons call made in OnOpen.
        DragonKnightSystem.Instance.Controller.BattleHud.ShowButtons();

        if(!m_Skip)
        {
            var dkDungeonData = DBManager.inst.DB_DragonKnightDungeon.Get(PlayerData.inst.uid);
            var curAssignedSkills = dkDungeonData.AssignedSkill;
            bool isArenaRoom = DragonKnightSystem.Instance.RoomManager.CurrentRoom.RoomType == "arena";
            // The tutorial path applies only when tutorials are not skipped, the talent skill slot
            // 1 holds a skill, and the current room is not an arena. Every other case starts the
            // battle at once.
            if(!NewTutorial.skipTutorial && curAssignedSkills.GetTalentSkill(1) != 0 && !isArenaRoom)
            {
                string point = NewTutorial.Instance.GetRecordPoint("Tutorial_skill_dragon_rider");
                if("finished" != point)
                {
                    // If another tutorial is already running, the method returns here. It neither
                    // starts the battle nor subscribes to the finish event.
                    if (TutorialManager.Instance.IsRunning)
                        return;

                    NewTutorial.Instance.InitTutorial("Tutorial_skill_dragon_rider");
                    NewTutorial.Instance.LoadTutorialData(point);
                    // The battle start is deferred to OnTutorialFinished, which runs when this
                    // tutorial ends.
                    TutorialManager.Instance.onTutotialFinished += OnTutorialFinished;
                }
                else
                {
                    BattleManager.Instance.Start();
                }
            }
            else
            {
                BattleManager.Instance.Start();
            }
        }
    }

    public void OnSkip()
    {
        // Puts the time scale back to normal speed before the battle is auto-resolved.
        Time.timeScale = 1f;
        m_Skip = true;
        BattleManager.Instance.AutoAttack();
        UIManager.inst.ClosePopup(ID);
    }

    public void OnStartGame()
    {
        UIManager.inst.ClosePopup(ID);
    }
    #endregion
    /// <summary>
    /// Starts the deferred battle, then unsubscribes so that one tutorial finish leads to one
    /// start.
    /// </summary>
    void OnTutorialFinished()
    {
        BattleManager.Instance.Start();
        TutorialManager.Instance.onTutotialFinished -= OnTutorialFinished;
    }
    public void OnInventoryBtnClick()
    {
        UI.UIManager.inst.OpenPopup("DragonKnight/DragonKnightDungeonInventoryPopup", null);
    }
    public void OnTemporaryItemClicked()
    {
        UI.UIManager.inst.OpenPopup("DungeonTemporaryItemsPopup", null);
    }
}
