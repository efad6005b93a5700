// Stand-in for the game server's Merlin actions: the trials' battles, battle chests, benefits and ranks,
// and the tower's guardian fights, buff store, mine-field gathers, fights between players, logs and
// ranks, answered from the players' state and the config, with one plain fight rule for both.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        private const long MagicTowerCoin = 20094;

        #region Merlin fights

        /// <summary>Troops by unit id of a config's units (unit internal id: count), each count times scale, rounded up.</summary>
        private static JsonObject MerlinUnits(JsonNode units, double scale)
        {
            JsonObject troops = new JsonObject();
            foreach (KeyValuePair<string, JsonNode> unit in units as JsonObject ?? new JsonObject())
            {
                string id = CityConfigById("unit_statistics", EvNum(JsonValue.Create(unit.Key)))?["id"]?.ToString();
                long count = (long)Math.Ceiling(EvNum(unit.Value) * scale);
                if (id != null && count > 0)
                {
                    troops[id] = EvNum(troops[id]) + count;
                }
            }
            return troops;
        }

        private static long MerlinCount(JsonObject troops)
        {
            return troops.Sum(t => EvNum(t.Value));
        }

        /// <summary>
        /// A fight of the trials or the tower: the fight rule (WorldFight), each side's strike raised by
        /// its run's boost. Answers whether the attacker won, and each side's troops left.
        /// </summary>
        private static bool MerlinFight(JsonObject attacker, double attackerBoost, JsonObject defender, double defenderBoost, out JsonObject attackerLeft, out JsonObject defenderLeft)
        {
            JsonObject[] fight = WorldFight(attacker, defender, attackerBoost, defenderBoost);
            attackerLeft = WorldTroopsLeft(fight[0]);
            defenderLeft = WorldTroopsLeft(fight[1]);
            return WorldWon(fight);
        }

        #endregion

        #region Merlin trials battles

        /// <summary>The week's entry of a day (0 Sunday): the battles cleared of its trial, its chest, the player's rank.</summary>
        private JsonObject MerlinDay(long day)
        {
            JsonArray daily = (JsonArray)MerlinWeek()["daily"];
            return day >= 0 && day < daily.Count ? daily[(int)day] as JsonObject : null;
        }

        /// <summary>The week's day of a trial's group (its first open day), -1 when there is no such group.</summary>
        private static long MerlinGroupDay(long groupId)
        {
            string days = CityConfigById("merlin_trials_group", groupId)?["open_day"]?.ToString();
            long day;
            return days != null && long.TryParse(days.Split(',')[0], out day) ? day : -1;
        }

        /// <summary>The troops the trial lends for a battle: its init_march_capacity of its player_unit_id.</summary>
        [ServerAction("Merlin:getCapacity")]
        private void MerlinCapacity(JsonObject args, Reply reply)
        {
            JsonObject battle = CityConfigById("merlin_trials_main", EvNum(args["battleId"]));
            if (battle == null)
            {
                EvFail(reply, 1, "no such battle");
                return;
            }
            reply.Payload = new JsonObject { ["capacity"] = EvNum(battle["init_march_capacity"]) };
        }

        /// <summary>
        /// Fights a battle of today's trial, the one after the last won: the lent troops against its
        /// monster (merlin_trials_monster); a win counts the battle cleared (and ranks the player), a loss
        /// is counted. Answers the week as Merlin:getStatus does, the result and the report.
        /// </summary>
        [ServerAction("Merlin:combat")]
        private void MerlinCombat(JsonObject args, Reply reply)
        {
            JsonObject battle = CityConfigById("merlin_trials_main", EvNum(args["battleId"]));
            long today = (long)DateTimeOffset.UtcNow.DayOfWeek;
            JsonObject day = MerlinDay(today);
            if (battle == null || MerlinGroupDay(EvNum(battle["trial_id"])) != today || EvNum(battle["number"]) != EvNum(day["number"]) + 1)
            {
                EvFail(reply, 1, "not the battle to fight today");
                return;
            }
            JsonObject troops = MerlinUnits(new JsonObject { [EvNum(battle["player_unit_id"]).ToString()] = EvNum(battle["init_march_capacity"]) }, 1);
            JsonObject monster = MerlinUnits(CityConfigById("merlin_trials_monster", EvNum(battle["monster_id"]))?["Units"], 1);
            bool win = MerlinFight(troops, 0, monster, 0, out JsonObject troopsLeft, out JsonObject monsterLeft);
            if (win)
            {
                day["number"] = EvNum(battle["number"]);
                day["rank"] = 1;
            }
            else
            {
                JsonObject lost = TnObject(MerlinWeek(), "lost");
                lost[battle["trial_id"].ToString()] = EvNum(lost[battle["trial_id"].ToString()]) + 1;
            }
            MerlinStatus(args, reply);
            JsonObject answer = (JsonObject)reply.Payload;
            answer["win"] = win;
            answer["detail"] = new JsonObject
            {
                ["attacker"] = new JsonObject { ["name"] = AlUser(_state.Uid)["name"]?.DeepClone(), ["start_total_troops"] = MerlinCount(troops), ["end_total_troops"] = MerlinCount(troopsLeft) },
                ["defender"] = new JsonObject { ["name"] = battle["name"]?.DeepClone(), ["start_total_troops"] = MerlinCount(monster), ["end_total_troops"] = MerlinCount(monsterLeft) },
            };
        }

        /// <summary>The group's battles whose chest the player has taken.</summary>
        private JsonArray MerlinRewarded(long groupId)
        {
            return EvRows(TnObject(MerlinWeek(), "rewarded"), groupId.ToString());
        }

        [ServerAction("Merlin:getBattleStatus")]
        private void MerlinBattleStatus(JsonObject args, Reply reply)
        {
            reply.Payload = new JsonObject { ["rewardedBattles"] = MerlinRewarded(EvNum(args["groupId"])).DeepClone() };
        }

        /// <summary>Takes a won battle's chest once: its first_reward_id's items of merlin_trials_rewards go to the bag.</summary>
        [ServerAction("Merlin:claimBattleReward")]
        private void MerlinClaimBattleReward(JsonObject args, Reply reply)
        {
            long battleId = EvNum(args["battleId"]);
            JsonObject battle = CityConfigById("merlin_trials_main", battleId);
            JsonObject day = battle == null ? null : MerlinDay(MerlinGroupDay(EvNum(battle["trial_id"])));
            JsonArray rewarded = battle == null ? null : MerlinRewarded(EvNum(battle["trial_id"]));
            if (day == null || EvNum(battle["number"]) > EvNum(day["number"]) || rewarded.Any(b => EvNum(b) == battleId))
            {
                EvFail(reply, 1, "no chest to take");
                return;
            }
            rewarded.Add(battleId);
            foreach (KeyValuePair<string, JsonNode> item in CityConfigById("merlin_trials_rewards", EvNum(battle["first_reward_id"]))?["Rewards"] as JsonObject ?? new JsonObject())
            {
                EvItem(long.Parse(item.Key), EvNum(item.Value), reply);
            }
            reply.Payload = new JsonObject { ["rewardedBattles"] = rewarded.DeepClone() };
        }

        /// <summary>
        /// The benefits a day's trial draws on (the group's id names its source: merlin_trial_construction
        /// the buildings'), as the player's shares of that source in user_benefit, by short key, as text.
        /// The stand-in keeps the buildings' share ("building"); the other sources' shares go by the trial's name.
        /// </summary>
        [ServerAction("Merlin:getBenefit")]
        private void MerlinBenefit(JsonObject args, Reply reply)
        {
            string source = HdConfig("merlin_trials_group", "open_day", EvNum(args["day"]))?["id"]?.ToString().Replace("merlin_trial_", "");
            string share = source == "construction" ? "building" : source;
            JsonObject benefits = new JsonObject();
            JsonObject row = _state.Table("user_benefit").OfType<JsonObject>().FirstOrDefault(r => EvNum(r["uid"]) == _state.Uid) ?? new JsonObject();
            foreach (KeyValuePair<string, JsonNode> property in row)
            {
                JsonNode value = share == null ? null : (property.Value as JsonObject)?[share];
                string shortKey = CityConfig("properties", property.Key)?["short_key"]?.ToString();
                if (value != null && !string.IsNullOrEmpty(shortKey))
                {
                    benefits[shortKey] = CityReal(value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            reply.Payload = new JsonObject { ["benefits"] = source == null ? new JsonObject() : new JsonObject { [source] = benefits } };
        }

        /// <summary>
        /// The trials' ranking of a group ("groupId", or "total" for the week): the players who cleared
        /// any of its battles, by battles cleared; the stand-in keeps the player's own trials alone.
        /// </summary>
        [ServerAction("Merlin:getLeaderBoard")]
        private void MerlinLeaderBoard(JsonObject args, Reply reply)
        {
            bool total = args["groupId"]?.ToString() == "total";
            long groupId = EvNum(args["groupId"]);
            JsonObject lost = TnObject(MerlinWeek(), "lost");
            long number = total ? ((JsonArray)MerlinWeek()["daily"]).Sum(d => EvNum(d?["number"])) : EvNum(MerlinDay(MerlinGroupDay(groupId))?["number"]);
            long died = total ? lost.Sum(l => EvNum(l.Value)) : EvNum(lost[groupId.ToString()]);
            JsonArray rank = new JsonArray();
            if (number > 0)
            {
                JsonObject me = MerlinRankRow(_state.Uid, 1);
                me["number"] = number;
                me["died"] = died;
                rank.Add(me);
            }
            reply.Payload = new JsonObject { ["rank"] = rank };
            if (rank.Count > 0)
            {
                ((JsonObject)reply.Payload)["me"] = rank[0].DeepClone();
            }
        }

        /// <summary>A player's row of the Merlin rankings: who they are, their alliance and their place.</summary>
        private JsonObject MerlinRankRow(long uid, long place)
        {
            JsonObject user = KingdomUser(uid) ?? new JsonObject();
            JsonObject alliance = AlRow(EvNum(user["alliance_id"]));
            return new JsonObject
            {
                ["uid"] = uid, ["world_id"] = EvNum(user["world_id"]), ["name"] = user["name"]?.DeepClone(), ["portrait"] = EvNum(user["portrait"]).ToString(),
                ["icon"] = user["icon"]?.DeepClone(), ["lord_title"] = EvNum(user["lord_title"]), ["power"] = EvNum(user["power"]),
                ["tag"] = alliance?["acronym"]?.DeepClone(), ["alliance_name"] = alliance?["name"]?.DeepClone(), ["symbol_code"] = alliance?["symbol_code"]?.ToString(),
                ["rank"] = place,
            };
        }

        #endregion

        #region Merlin tower

        private JsonObject MagicTowerUser(long uid = 0)
        {
            return (JsonObject)MagicTower(uid)["userData"];
        }

        private static JsonObject MagicTowerFloor(JsonObject user)
        {
            return CityConfigById("magic_tower_main", EvNum(user["towerId"]));
        }

        /// <summary>The mine a player holds, null when none.</summary>
        private JsonObject MagicTowerMine(long uid)
        {
            return _state.Table("magic_tower_mine").OfType<JsonObject>().FirstOrDefault(m => EvNum(m["uid"]) == uid);
        }

        /// <summary>The buffs the run bought (non-capacity items of magic_tower_shop): their values raise its troops' strike.</summary>
        private static double MagicTowerBoost(JsonObject user)
        {
            return (user["shopItems"] as JsonArray ?? new JsonArray()).Select(id => CityConfigById("magic_tower_shop", EvNum(id)))
                .Where(item => item != null && EvNum(item["type"]) != 2)
                .Sum(item => (item["Benefits"] as JsonObject ?? new JsonObject()).Sum(b => CityReal(b.Value)));
        }

        /// <summary>Coins to a player's bag; the changed row goes back only to the player's own client.</summary>
        private void MagicTowerGiveCoins(long uid, long count, Reply reply)
        {
            if (count <= 0)
            {
                return;
            }
            JsonObject row = BagRow(MagicTowerCoin, uid);
            if (row == null)
            {
                row = new JsonObject { ["uid"] = uid, ["item_id"] = MagicTowerCoin, ["quantity"] = 0 };
                _state.Table("user_consumable").Add(row);
            }
            row["quantity"] = EvNum(row["quantity"]) + count;
            JsonObject tower = MagicTower(uid);
            tower["crystal"] = EvNum(tower["crystal"]) + count;
            if (uid == _state.PlayerUid)
            {
                SetRow(reply, "user_consumable", row);
            }
        }

        /// <summary>The troops sent ("troops": unit id to count), none more than the run's troops; null when they can't go.</summary>
        private static JsonObject MagicTowerTroops(JsonObject args, JsonObject user)
        {
            JsonObject troops = new JsonObject();
            foreach (KeyValuePair<string, JsonNode> troop in args["troops"] as JsonObject ?? new JsonObject())
            {
                if (EvNum(troop.Value) > 0)
                {
                    troops[troop.Key] = EvNum(troop.Value);
                }
            }
            long count = MerlinCount(troops);
            return count > 0 && count <= EvNum(user["capacity"]) ? troops : null;
        }

        /// <summary>The coins a mine's holder has gathered so far: the floor's output a second since the gather began.</summary>
        private long MagicTowerGathered(JsonObject mine)
        {
            JsonObject floor = MagicTowerFloor(MagicTowerUser(EvNum(mine["uid"])));
            long seconds = EvNum(floor?["acquisition_time"]);
            return EvNum(floor?["output"]) * Math.Max(0, Math.Min(seconds, seconds - (EvNum(mine["end_time"]) - EventNow())));
        }

        /// <summary>
        /// A player takes a mine of their floor's mine level ("index", from 1) with troops: the gather runs the
        /// floor's acquisition_time as a job of theirs.
        /// </summary>
        private void MagicTowerOccupy(Reply reply, long uid, long index, JsonObject troops, bool withDragon)
        {
            JsonObject user = MagicTowerUser(uid);
            JsonObject floor = MagicTowerFloor(user);
            JsonObject who = KingdomUser(uid) ?? new JsonObject();
            JsonObject alliance = AlRow(EvNum(who["alliance_id"]));
            long now = EventNow();
            JsonObject mine = new JsonObject
            {
                ["uid"] = uid, ["world_id"] = EvNum(who["world_id"]), ["name"] = who["name"]?.DeepClone(), ["alliance_id"] = EvNum(who["alliance_id"]),
                ["alliance_name"] = alliance?["name"]?.DeepClone() ?? "", ["tag"] = alliance?["acronym"]?.DeepClone() ?? "", ["symbol_code"] = alliance?["symbol_code"]?.ToString() ?? "",
                ["mine_level"] = EvNum(floor["mine_level"]), ["index"] = index, ["end_time"] = now + EvNum(floor["acquisition_time"]),
                ["troops"] = troops.DeepClone(), ["with_dragon"] = withDragon ? "1" : "0",
            };
            _state.Table("magic_tower_mine").Add(mine);
            JsonObject job = StartJob(uid == _state.PlayerUid ? reply : new Reply(), 0, EvNum(floor["acquisition_time"]), new JsonObject { ["magic_tower_mine"] = index }, uid);
            user["mineId"] = index;
            user["mineJobId"] = EvNum(job["job_id"]);
        }

        /// <summary>A player's mine is let go: the row, its job (the job's removal goes back only to its player's client).</summary>
        private void MagicTowerLeaveMine(Reply reply, JsonObject mine)
        {
            long uid = EvNum(mine["uid"]);
            JsonObject user = MagicTowerUser(uid);
            _state.Table("magic_tower_mine").Remove(mine);
            JsonObject job = JobRow(EvNum(user["mineJobId"]));
            if (job != null && uid == _state.PlayerUid)
            {
                EndJob(reply, job);
            }
            else if (job != null)
            {
                _state.Table("job").Remove(job);
            }
            user["mineId"] = 0;
            user["mineJobId"] = 0;
        }

        /// <summary>
        /// The gathers whose time is up end (with each action): their holders get the coins the mine gave
        /// (the floor's output a second for the gather's time), and the player's client hears that its
        /// gather is done, with its page of the mine field.
        /// </summary>
        private void MagicTowerGathersDue(Reply reply)
        {
            foreach (JsonObject mine in _state.Table("magic_tower_mine").OfType<JsonObject>().Where(m => EvNum(m["end_time"]) <= EventNow()).ToList())
            {
                long uid = EvNum(mine["uid"]);
                MagicTowerGiveCoins(uid, MagicTowerGathered(mine), reply);
                MagicTowerLeaveMine(reply, mine);
                if (uid == _state.PlayerUid)
                {
                    QueuePush("magic_tower_gather_done", MagicTowerFieldAnswer(EvNum(mine["mine_level"]), EvNum(mine["index"]), uid));
                }
            }
        }

        /// <summary>The page of the mine field of that mine level holding the mine ("index" from 1), with the run of the player (or of uid).</summary>
        private JsonObject MagicTowerFieldAnswer(long mineLevel, long index, long uid = 0)
        {
            JsonObject answer = MagicTowerPage(mineLevel, (index - 1) / 9 + 1, uid);
            answer["user_data"] = MagicTowerUser(uid).DeepClone();
            return answer;
        }

        /// <summary>A mine of the player's mine field (its index from 1) by its page and place on the page ("page", "index" from 0), 0 when off the page.</summary>
        private static long MagicTowerIndex(JsonObject args)
        {
            long place = EvNum(args["index"]);
            return EvNum(args["page"]) >= 1 && place >= 0 && place < 9 ? (EvNum(args["page"]) - 1) * 9 + place + 1 : 0;
        }

        /// <summary>
        /// Fights the floor's guardian (magic_tower_monster) with the run's troops, shared out as the floor's
        /// player units (magic_tower_player_unit) are; a win clears the floor and brings its magic (mana); the
        /// troops lost leave the run.
        /// </summary>
        [ServerAction("magicTower:challengeTower")]
        private void MagicTowerChallenge(JsonObject args, Reply reply)
        {
            JsonObject user = MagicTowerUser();
            JsonObject floor = MagicTowerFloor(user);
            JsonObject monster = CityConfigById("magic_tower_monster", EvNum(floor?["monster_id"]));
            if (monster == null || EvNum(user["cleared"]) != 0 || EvNum(user["capacity"]) <= 0)
            {
                EvFail(reply, 1, "no guardian to fight");
                return;
            }
            JsonObject units = CityConfigById("magic_tower_player_unit", EvNum(floor["player_unit_id"]))?["Units"] as JsonObject ?? new JsonObject();
            double shares = units.Sum(u => EvNum(u.Value));
            JsonObject troops = MerlinUnits(units, shares > 0 ? EvNum(user["capacity"]) / shares : 0);
            JsonObject guardian = MerlinUnits(monster["Units"], 1);
            bool win = MerlinFight(troops, MagicTowerBoost(user), guardian, 0, out JsonObject troopsLeft, out JsonObject guardianLeft);
            user["capacity"] = Math.Max(0, EvNum(user["capacity"]) - (MerlinCount(troops) - MerlinCount(troopsLeft)));
            if (win)
            {
                user["cleared"] = 1;
                user["magic"] = EvNum(user["magic"]) + EvNum(floor["magic"]);
            }
            reply.Payload = new JsonObject
            {
                ["userData"] = user.DeepClone(), ["win"] = win, ["start_troops"] = troops.DeepClone(),
                ["defender_id"] = EvNum(floor["monster_id"]), ["defender_name"] = monster["id"]?.DeepClone(),
                ["detail"] = MagicTowerReport(_state.Uid, troops, troopsLeft, 0, monster["id"]?.ToString(), guardian, guardianLeft, win, 0, false),
            };
        }

        /// <summary>A fight's report as the tower's report screen reads it (a war report's "data").</summary>
        private JsonObject MagicTowerReport(long attacker, JsonObject troops, JsonObject troopsLeft, long defender, string defenderName, JsonObject enemy, JsonObject enemyLeft, bool win, long crystal, bool revenge)
        {
            JsonObject Side(long uid, string name, JsonObject start, JsonObject end) => new JsonObject
            {
                ["uid"] = uid.ToString(), ["name"] = name, ["start_troops"] = new JsonObject(start.Select(t => KeyValuePair.Create(t.Key, (JsonNode)EvNum(t.Value).ToString()))),
                ["end_troops"] = new JsonObject(end.Select(t => KeyValuePair.Create(t.Key, (JsonNode)EvNum(t.Value).ToString()))),
            };
            string attackerName = KingdomUser(attacker)?["name"]?.ToString();
            string name = defender != 0 ? KingdomUser(defender)?["name"]?.ToString() : defenderName;
            return new JsonObject
            {
                ["data"] = new JsonObject
                {
                    ["k"] = EvNum(KingdomUser(attacker)?["world_id"]).ToString(), ["is_attacker"] = true, ["winner_uid"] = (win ? attacker : defender).ToString(),
                    ["attacker"] = new JsonObject { ["uid"] = attacker.ToString(), ["name"] = attackerName },
                    ["defender"] = new JsonObject { ["uid"] = defender.ToString(), ["name"] = name },
                    ["attacker_troop_detail"] = new JsonArray(Side(attacker, attackerName, troops, troopsLeft)),
                    ["defender_troop_detail"] = new JsonArray(Side(defender, name, enemy, enemyLeft)),
                    ["crystal"] = crystal, ["is_magic_tower_revenge"] = revenge,
                },
            };
        }

        /// <summary>
        /// Buys an item of the buff store (magic_tower_shop "shopId") with mana: an item of a floor reached,
        /// whose guardian (if any) is beaten, one a floor; a capacity item (type 2) brings back its para_1
        /// share of the run's troops, up to their full count; the other items' benefits raise the run's strike.
        /// </summary>
        [ServerAction("magicTower:buyItem")]
        private void MagicTowerBuyItem(JsonObject args, Reply reply)
        {
            JsonObject user = MagicTowerUser();
            JsonObject current = MagicTowerFloor(user);
            JsonObject item = CityConfigById("magic_tower_shop", EvNum(args["shopId"]));
            long level = EvNum(CityConfigById("magic_tower_main", EvNum(item?["magic_tower_id"]))?["level"]);
            JsonArray bought = (JsonArray)user["shopItems"];
            bool beaten = level < EvNum(current?["level"]) || (level == EvNum(current?["level"]) && (EvNum(current["monster_id"]) == 0 || EvNum(user["cleared"]) != 0));
            bool capacity = EvNum(item?["type"]) == 2;
            if (item == null || !beaten || bought.Any(b => EvNum(CityConfigById("magic_tower_main", EvNum(CityConfigById("magic_tower_shop", EvNum(b))?["magic_tower_id"]))?["level"]) == level))
            {
                EvFail(reply, 1, "not for sale on this floor");
                return;
            }
            if (EvNum(user["magic"]) < EvNum(item["price"]) || (capacity && EvNum(user["capacity"]) >= EvNum(user["maxCapacity"])))
            {
                EvFail(reply, 2, capacity ? "troops full or too little mana" : "too little mana");
                return;
            }
            user["magic"] = EvNum(user["magic"]) - EvNum(item["price"]);
            if (capacity)
            {
                user["capacity"] = Math.Min(EvNum(user["maxCapacity"]), EvNum(user["capacity"]) + (long)Math.Round(CityReal(item["para_1"]) * EvNum(user["maxCapacity"])));
            }
            bought.Add(EvNum(args["shopId"]));
            reply.Payload = new JsonObject { ["magic"] = user["magic"].DeepClone(), ["capacity"] = user["capacity"].DeepClone(), ["shopItems"] = bought.DeepClone() };
        }

        /// <summary>The mine of that mine level at that index (from 1), null when it is free.</summary>
        private JsonObject MagicTowerMineAt(long mineLevel, long index)
        {
            return _state.Table("magic_tower_mine").OfType<JsonObject>().FirstOrDefault(m => EvNum(m["mine_level"]) == mineLevel && EvNum(m["index"]) == index);
        }

        /// <summary>Gathers a free mine of the floor's mine field ("page", "index" from 0) with troops of the run; answers the page and the run.</summary>
        [ServerAction("magicTower:gather")]
        private void MagicTowerGather(JsonObject args, Reply reply)
        {
            MagicTowerGatherAt(args, MagicTowerIndex(args), reply);
        }

        /// <summary>Gathers the first free mine of the floor's mine field, as magicTower:gather does.</summary>
        [ServerAction("magicTower:findFreeMine")]
        private void MagicTowerFindFreeMine(JsonObject args, Reply reply)
        {
            long mineLevel = EvNum(MagicTowerFloor(MagicTowerUser())?["mine_level"]);
            long index = 1;
            while (MagicTowerMineAt(mineLevel, index) != null)
            {
                index++;
            }
            MagicTowerGatherAt(args, index, reply);
        }

        /// <summary>Gathers the floor's mine at that index (from 1) with troops of the run ("troops", "with_dragon") when it is free.</summary>
        private void MagicTowerGatherAt(JsonObject args, long index, Reply reply)
        {
            JsonObject user = MagicTowerUser();
            JsonObject floor = MagicTowerFloor(user);
            JsonObject troops = MagicTowerTroops(args, user);
            if (floor == null || index == 0 || MagicTowerMine(_state.Uid) != null || troops == null || MagicTowerMineAt(EvNum(floor["mine_level"]), index) != null)
            {
                EvFail(reply, 1, "mine not free to gather");
                return;
            }
            MagicTowerOccupy(reply, _state.Uid, index, troops, MerlinText(args["with_dragon"]) == "true");
            reply.Payload = MagicTowerFieldAnswer(EvNum(floor["mine_level"]), index);
        }

        private static string MerlinText(JsonNode node)
        {
            return node == null ? null : node.ToJsonString().Trim('"').ToLowerInvariant();
        }

        /// <summary>
        /// Attacks another player's mine of the field ("page", "index" from 0, held by "target_uid") with troops
        /// of the run, out of a lost fight's rest (canBattle): a win takes the mine (a gather of the attacker's
        /// begins) and the coins its holder had gathered, and puts the attacker on the holder's revenge list;
        /// a loss rests the attacker's troops for magic_tower_battle_cd. Both logs keep the fight, the troops
        /// lost leave both runs, and the holder's client hears of the mine taken.
        /// </summary>
        [ServerAction("magicTower:pvpBattle")]
        private void MagicTowerPvp(JsonObject args, Reply reply)
        {
            JsonObject user = MagicTowerUser();
            JsonObject floor = MagicTowerFloor(user);
            long index = MagicTowerIndex(args);
            JsonObject troops = MagicTowerTroops(args, user);
            JsonObject mine = MagicTowerMineAt(EvNum(floor?["mine_level"]), index);
            if (mine == null || EvNum(mine["uid"]) != EvNum(args["target_uid"]) || EvNum(mine["uid"]) == _state.Uid || MagicTowerMine(_state.Uid) != null || troops == null)
            {
                EvFail(reply, 1, "no mine to attack");
                return;
            }
            if (EvNum(user["canBattle"]) > EventNow())
            {
                EvFail(reply, 2, "troops resting");
                return;
            }
            long defender = EvNum(mine["uid"]);
            JsonObject guard = (JsonObject)mine["troops"];
            bool win = MerlinFight(troops, MagicTowerBoost(user), guard, MagicTowerBoost(MagicTowerUser(defender)), out JsonObject troopsLeft, out JsonObject guardLeft);
            long loot = win ? MagicTowerGathered(mine) : 0;
            MagicTowerFought(reply, defender, troops, troopsLeft, guard, guardLeft, win);
            if (win)
            {
                MagicTowerLeaveMine(reply, mine);
                MagicTowerOccupy(reply, _state.Uid, index, troopsLeft, MerlinText(args["with_dragon"]) == "true");
                MagicTowerGiveCoins(_state.Uid, loot, reply);
                JsonObject enemy = MagicTower(defender);
                JsonObject who = KingdomUser(_state.Uid) ?? new JsonObject();
                EvRows(enemy, "revenge").Insert(0, new JsonObject
                {
                    ["id"] = MagicTowerNextId(), ["uid"] = _state.Uid, ["uname"] = who["name"]?.DeepClone(), ["atag"] = AlRow(EvNum(who["alliance_id"]))?["acronym"]?.DeepClone() ?? "",
                    ["k"] = EvNum(who["world_id"]), ["item_id"] = MagicTowerCoin, ["count"] = loot, ["troops"] = troopsLeft.DeepClone(),
                });
                MagicTowerUser(defender)["showRedPoint"] = 1;
                if (defender == _state.PlayerUid)
                {
                    QueuePush("magic_tower_combat_failure", MagicTowerFieldAnswer(EvNum(mine["mine_level"]), index, defender));
                }
            }
            JsonObject answer = win ? MagicTowerFieldAnswer(EvNum(floor?["mine_level"]), index) : new JsonObject { ["user_data"] = user.DeepClone() };
            answer["win"] = win;
            answer["detail"] = MagicTowerReport(_state.Uid, troops, troopsLeft, defender, null, guard, guardLeft, win, loot, false);
            reply.Payload = answer;
        }

        private long MagicTowerNextId()
        {
            JsonObject towers = _state.Section("magic_tower");
            long id = EvNum(towers["next_id"]) + 1;
            towers["next_id"] = id;
            return id;
        }

        /// <summary>
        /// A fight between two runs is over: the troops lost leave both, a loss rests the attacker's troops
        /// (magic_tower_battle_cd), and both players' logs keep it.
        /// </summary>
        private void MagicTowerFought(Reply reply, long defender, JsonObject troops, JsonObject troopsLeft, JsonObject guard, JsonObject guardLeft, bool win)
        {
            JsonObject user = MagicTowerUser();
            JsonObject enemy = MagicTowerUser(defender);
            user["capacity"] = Math.Max(0, EvNum(user["capacity"]) - (MerlinCount(troops) - MerlinCount(troopsLeft)));
            enemy["capacity"] = Math.Max(0, EvNum(enemy["capacity"]) - (MerlinCount(guard) - MerlinCount(guardLeft)));
            if (!win)
            {
                user["canBattle"] = EventNow() + EvNum(CityConfig("game_config", "magic_tower_battle_cd")?["value"]);
            }
            JsonObject Side(long uid)
            {
                JsonObject who = KingdomUser(uid) ?? new JsonObject();
                JsonObject alliance = AlRow(EvNum(who["alliance_id"]));
                return new JsonObject
                {
                    ["uid"] = uid, ["uname"] = who["name"]?.DeepClone(), ["aid"] = EvNum(who["alliance_id"]), ["aname"] = alliance?["name"]?.DeepClone() ?? "",
                    ["atag"] = alliance?["acronym"]?.DeepClone() ?? "", ["k"] = EvNum(who["world_id"]),
                };
            }
            JsonObject log = new JsonObject
            {
                ["id"] = MagicTowerNextId(), ["owner"] = Side(_state.Uid), ["target"] = Side(defender), ["win_id"] = win ? _state.Uid : defender, ["end_time"] = EventNow(),
            };
            EvRows(MagicTower(), "logs").Insert(0, log);
            EvRows(MagicTower(defender), "logs").Insert(0, log.DeepClone());
        }

        /// <summary>
        /// Strikes back at a player of the revenge list ("opp_uid") who holds no mine now, with troops of the
        /// run out of a rest: the troops they took the mine with stand against them; a win brings back the coins
        /// they took and strikes them off the list.
        /// </summary>
        [ServerAction("magicTower:revenge")]
        private void MagicTowerRevenge(JsonObject args, Reply reply)
        {
            JsonObject user = MagicTowerUser();
            long opponent = EvNum(args["opp_uid"]);
            JsonArray revenge = EvRows(MagicTower(), "revenge");
            JsonObject entry = revenge.OfType<JsonObject>().FirstOrDefault(r => EvNum(r["uid"]) == opponent);
            JsonObject troops = MagicTowerTroops(args, user);
            if (entry == null || MagicTowerMine(opponent) != null || troops == null)
            {
                EvFail(reply, 1, "no one to strike back at");
                return;
            }
            if (EvNum(user["canBattle"]) > EventNow())
            {
                EvFail(reply, 2, "troops resting");
                return;
            }
            JsonObject guard = (JsonObject)entry["troops"];
            bool win = MerlinFight(troops, MagicTowerBoost(user), guard, MagicTowerBoost(MagicTowerUser(opponent)), out JsonObject troopsLeft, out JsonObject guardLeft);
            MagicTowerFought(reply, opponent, troops, troopsLeft, guard, guardLeft, win);
            long loot = win ? EvNum(entry["count"]) : 0;
            if (win)
            {
                revenge.Remove(entry);
                MagicTowerGiveCoins(_state.Uid, loot, reply);
            }
            else
            {
                entry["troops"] = guardLeft;
            }
            reply.Payload = new JsonObject
            {
                ["win"] = win, ["user_data"] = user.DeepClone(),
                ["detail"] = MagicTowerReport(_state.Uid, troops, troopsLeft, opponent, null, guard, guardLeft, win, loot, true),
            };
        }

        /// <summary>Ends a lost fight's rest at once, for a gold a started alliance_donate_cd_second_per_gold seconds, as the game prices it.</summary>
        [ServerAction("magicTower:clearCdTime")]
        private void MagicTowerClearCd(JsonObject args, Reply reply)
        {
            JsonObject user = MagicTowerUser();
            long left = EvNum(user["canBattle"]) - EventNow();
            if (left <= 0)
            {
                EvFail(reply, 1, "no rest to end");
                return;
            }
            if (!PayGold(reply, GoldFor(left, "alliance_donate_cd_second_per_gold")))
            {
                return;
            }
            user["canBattle"] = 0;
            user["battleCdTime"] = 0;
            reply.Payload = new JsonObject { ["battle_cd_time"] = 0, ["can_battle"] = 0 };
        }

        /// <summary>Starts the run over (the highest floor stays): not while a mine is gathered outside a floor's novice protection.</summary>
        [ServerAction("magicTower:reset")]
        private void MagicTowerReset(JsonObject args, Reply reply)
        {
            JsonObject tower = MagicTower();
            JsonObject mine = MagicTowerMine(_state.Uid);
            if (mine != null && EvNum(MagicTowerFloor((JsonObject)tower["userData"])?["novice_protection"]) <= 0)
            {
                EvFail(reply, 1, "a mine is being gathered");
                return;
            }
            if (mine != null)
            {
                MagicTowerLeaveMine(reply, mine);
            }
            tower.Remove("userData");
            tower.Remove("exit_time");
            reply.Payload = new JsonObject { ["userData"] = MagicTowerUser().DeepClone() };
        }

        /// <summary>The player's fights in the tower, newest first, and their revenge list with where each player's mine is now.</summary>
        [ServerAction("magicTower:getBattleLog")]
        private void MagicTowerBattleLog(JsonObject args, Reply reply)
        {
            JsonObject tower = MagicTower();
            MagicTowerUser()["showRedPoint"] = 0;
            JsonArray revenge = new JsonArray();
            foreach (JsonObject entry in EvRows(tower, "revenge").OfType<JsonObject>())
            {
                JsonObject row = (JsonObject)entry.DeepClone();
                row.Remove("troops");
                JsonObject mine = MagicTowerMine(EvNum(entry["uid"]));
                if (mine != null)
                {
                    row["page"] = (EvNum(mine["index"]) - 1) / 9 + 1;
                    row["index"] = (EvNum(mine["index"]) - 1) % 9;
                    row["mine_level"] = EvNum(mine["mine_level"]);
                    row["mine_id"] = EvNum(MagicTowerUser(EvNum(entry["uid"]))["towerId"]);
                    row["end_time"] = EvNum(mine["end_time"]);
                }
                revenge.Add(row);
            }
            reply.Payload = new JsonObject { ["logs"] = EvRows(tower, "logs").DeepClone(), ["revenge_list"] = revenge };
        }

        /// <summary>Strikes players off the revenge list ("index": their entries' ids).</summary>
        [ServerAction("magicTower:deleteLogByIndex")]
        private void MagicTowerDeleteLogs(JsonObject args, Reply reply)
        {
            HashSet<long> ids = new HashSet<long>((args["index"] as JsonArray ?? new JsonArray()).Select(id => EvNum(id)));
            JsonArray revenge = EvRows(MagicTower(), "revenge");
            foreach (JsonNode entry in revenge.Where(r => ids.Contains(EvNum(r?["id"]))).ToList())
            {
                revenge.Remove(entry);
            }
        }

        /// <summary>The tower's ranking until the week's end: the players by the coins (crystal) the tower gave them, with their runs' troops.</summary>
        [ServerAction("magicTower:getLeaderboard")]
        private void MagicTowerLeaderboard(JsonObject args, Reply reply)
        {
            JsonArray rank = new JsonArray();
            foreach (var tower in _state.Section("magic_tower").Where(t => t.Value is JsonObject run && EvNum(run["crystal"]) > 0).OrderByDescending(t => EvNum(t.Value["crystal"])))
            {
                JsonObject row = MerlinRankRow(long.Parse(tower.Key), rank.Count + 1);
                row["crystal"] = EvNum(tower.Value["crystal"]);
                row["capacity"] = EvNum(tower.Value["userData"]?["capacity"]);
                rank.Add(row);
            }
            long day = (long)DateTimeOffset.UtcNow.DayOfWeek;
            JsonObject answer = new JsonObject { ["expires"] = (EventNow() / EventDay + 7 - day) * EventDay, ["rank"] = rank };
            JsonNode me = rank.FirstOrDefault(r => EvNum(r["uid"]) == _state.Uid);
            if (me != null)
            {
                answer["me"] = me.DeepClone();
            }
            reply.Payload = answer;
        }

        #endregion
    }
}
