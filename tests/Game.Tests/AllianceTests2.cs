// Tests of the alliance jobs (shared/gaps/jobs.md): 79 casting a dragon-altar (alliance temple) spell.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using DB;
using GameServerStandIn;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The alliance-building jobs, started where the program starts them, against the seed's alliance
    /// 501 "STG" of uid 1002 and its dragon altar (temple 7101).
    /// </summary>
    [Collection("Game")]
    public class AllianceTests2 : IDisposable
    {
        private const long Stg = 501;
        private readonly GameFixture game;

        public AllianceTests2(GameFixture game)
        {
            this.game = game;
            game.Fresh();
        }

        public void Dispose()
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            game.Frames(2);
        }

        private int Count(string action) => game.Received(action).Count;

        private static long Num(JsonNode node) => long.Parse(node.ToJsonString().Trim('"'));

        private static T Top<T>() where T : Popup => UnityEngine.Object.FindObjectsOfType<T>().LastOrDefault(p => p.gameObject.activeInHierarchy);

        private static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(owner);

        private GameState State => game.Server.Handlers.State;

        private JsonObject StgRow => State.Table("alliance").OfType<JsonObject>().First(a => Num(a["alliance_id"]) == Stg);

        /// <summary>Joins STG (the join list's Join) unless in it, and gives the player a title as the leader would; the game reloads the alliance.</summary>
        private void JoinWithTitle(int title)
        {
            if (PlayerData.inst.allianceId != Stg)
            {
                Assert.Equal(0, PlayerData.inst.allianceId);
                int joins = Count("Alliance:joinAlliance");
                AllianceManager.Instance.JoinAlliance(Stg, null);
                game.Sent("Alliance:joinAlliance", joins);
                Assert.Equal(Stg, PlayerData.inst.allianceId);
            }
            State.Table("alliance_roster").OfType<JsonObject>().First(r => Num(r["uid"]) == PlayerData.inst.uid && Num(r["alliance_id"]) == Stg)["title"] = title;
            int before = Count("Alliance:getAllianceInfo");
            AllianceManager.Instance.OnGameModeReady();
            game.Sent("Alliance:getAllianceInfo", before);
            Assert.Equal(title, PlayerData.inst.allianceData.members.Get(PlayerData.inst.uid).title);
        }

        [Fact]
        public void CastsADragonAltarSpellFromTheTempleDialog()
        {
            JoinWithTitle(AllianceTitle.Duke);
            JsonNode magic = State.Table("magic").DeepClone();
            try
            {
                int before = Count("AllianceTemple:loadTempleInfo");
                UIManager.inst.OpenDlg("Alliance/AllianceTempleSkillDlg");
                AllianceTempleSkillDlg altar = UIManager.inst.GetDlg<AllianceTempleSkillDlg>("Alliance/AllianceTempleSkillDlg");
                Assert.Equal(Stg, Num(game.Sent("AllianceTemple:loadTempleInfo", before)["alliance_id"]));
                Assert.Equal("200/1000", Field<UILabel>(altar, "m_labelManaPoint").text);
                AllianceTempleSkillItem gather = altar.GetComponentsInChildren<AllianceTempleSkillItem>(true)
                    .Single(i => Field<TempleSkillInfo>(i, "m_templeSkillInfo")?.internalId == 15401);
                Assert.False(Field<GameObject>(gather, "m_lockRoot").activeSelf);
                gather.OnClicked();
                SkillInfoPopup info = Top<SkillInfoPopup>();
                Assert.Equal("alliance_altar_cast_spell_button", info.btnHintText.text);
                before = Count("AllianceTemple:castSpell");
                info.OnSkillBtnPressed();
                Assert.Equal(15401, Num(game.Sent("AllianceTemple:castSpell", before)["config_id"]));
                Assert.Equal(150, PlayerData.inst.allianceData.manaPoint);
                Assert.True(DBManager.inst.DB_AllianceMagic.GetSkillCdTime(Stg, 15401) > 0);
                Assert.Null(UIManager.inst.GetDlg<AllianceTempleSkillDlg>("Alliance/AllianceTempleSkillDlg"));
            }
            finally
            {
                StgRow["mana_point"] = 200;
                State.Tables["magic"] = magic;
                JoinWithTitle(AllianceTitle.Vassal);
            }
        }
    }
}
