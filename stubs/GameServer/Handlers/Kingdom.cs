// Stand-in for the game server's kingdom actions: the kingdom task event (the "kingdom_task" section of
// the event list, its phase rewards) and the king's kingdom: treasury, titles, gifts and king skills,
// kept in the seed's "world" section.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>The kingdom task of the seed's "world" section: its festival row, window, the kingdom's score, phases and the phases claimed.</summary>
        private JsonObject KingdomTask()
        {
            return _state.Section("world")["kingdom_task"] as JsonObject;
        }

        /// <summary>
        /// While the kingdom task runs, the event list carries its festival and its "kingdom_task"
        /// section (progress, claimed phase ids, phase rows).
        /// </summary>
        private void KingdomTaskListing(JsonObject payload, long now)
        {
            JsonObject task = KingdomTask();
            if (task == null || now < WorldNumber(task["start_time"]) || now >= WorldNumber(task["end_time"]))
            {
                return;
            }
            if (!(payload["festivals"] is JsonArray festivals))
            {
                payload["festivals"] = festivals = new JsonArray();
            }
            festivals.Add(new JsonObject { ["activity_id"] = WorldNumber(task["activity_id"]), ["start_time"] = WorldNumber(task["start_time"]), ["end_time"] = WorldNumber(task["end_time"]) });
            payload["kingdom_task"] = KingdomTaskSection(task);
        }

        /// <summary>
        /// The server's scheduler runs the kingdom task from start to end (0 and 0 end it) and tells
        /// the players that their event list changed ("activity_notice").
        /// </summary>
        public void ScheduleKingdomTask(long start, long end)
        {
            lock (_lock)
            {
                JsonObject task = KingdomTask();
                task["start_time"] = start;
                task["end_time"] = end;
                _pendingPushes.Add(new JsonObject { ["cmd"] = "activity_notice", ["payload"] = new JsonObject() });
            }
        }

        /// <summary>
        /// The throne's war as the server's scheduler moves it: "fighting" while it runs, "protected"
        /// once it has ended with its king (0 for none); the player's title follows (1 the king's). A
        /// reign ends when the next war starts and a new king's begins in the kingdom's hall of kings,
        /// with the king's gifts unsent. The changed rows reach the player with the next reply.
        /// </summary>
        public void ThroneWar(long kingdom, string state, long king)
        {
            lock (_lock)
            {
                JsonObject wonder = (_state.Section("world")["wonder"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().First(w => WorldNumber(w["world_id"]) == kingdom);
                JsonObject user = _state.Table("user_info").OfType<JsonObject>().First(u => WorldNumber(u["uid"]) == _state.Uid);
                JsonArray hall = KingdomHall();
                JsonObject reign = hall.OfType<JsonObject>().FirstOrDefault(r => WorldNumber(r["world_id"]) == kingdom && WorldNumber(r["end_time"]) == 0);
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                if (reign != null && WorldNumber(reign["uid"]) != king)
                {
                    reign["end_time"] = now;
                }
                if (king != 0 && (reign == null || WorldNumber(reign["uid"]) != king))
                {
                    hall.Add(new JsonObject { ["id"] = hall.Count + 1, ["world_id"] = kingdom, ["uid"] = king, ["name"] = (KingdomUser(king)?["name"] ?? "").DeepClone(), ["start_time"] = now, ["end_time"] = 0 });
                    KingdomPart("king_gifts", kingdom).Remove("sent");
                }
                wonder["state"] = state;
                wonder["king_uid"] = king;
                user["title"] = king == _state.Uid ? 1 : 0;
                QueueRow("wonder", wonder);
                QueueRow("user_info", user);
            }
        }

        /// <summary>The reigns of the kingdoms' kings (the world's "hall_of_king"), made when missing.</summary>
        private JsonArray KingdomHall()
        {
            return EvRows(_state.Section("world"), "hall_of_king");
        }

        /// <summary>The kings of the kingdom ("world_id") and their reigns, as its "hall_of_king" rows (a reign still running ends at 0).</summary>
        [ServerAction("king:loadHallOfKingData")]
        private void LoadHallOfKingData(JsonObject args, Reply reply)
        {
            reply.Set["hall_of_king"] = new JsonArray(KingdomHall().Where(r => WorldNumber(r["world_id"]) == WorldNumber(args["world_id"])).Select(r => r.DeepClone()).ToArray());
        }

        /// <summary>
        /// The king renames the kingdom's throne ("kingdom_name", 3 to 20 bytes) once a day: the
        /// wonder row's name and last change are answered.
        /// </summary>
        [ServerAction("wonder:changeKingdomName")]
        private void ChangeKingdomName(JsonObject args, Reply reply)
        {
            JsonObject wonder = KingdomWonder(out _);
            string name = Text(args["kingdom_name"]) ?? "";
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            int bytes = System.Text.Encoding.UTF8.GetByteCount(name);
            if (wonder == null || WorldNumber(wonder["king_uid"]) != _state.Uid)
            {
                WorldError(reply, 1200175, "only the king renames the kingdom");
                return;
            }
            if (name.Length < 3 || bytes > 20 || now < WorldNumber(wonder["last_change_name_time"]) + 86400)
            {
                WorldError(reply, 1200176, "the name cannot be changed");
                return;
            }
            wonder["name"] = name;
            wonder["last_change_name_time"] = now;
            WorldSetRow(reply, "wonder", wonder);
        }

        private static JsonObject KingdomTaskSection(JsonObject task)
        {
            return new JsonObject
            {
                ["progress"] = WorldNumber(task["progress"]),
                ["claimed"] = (task["claimed"] ?? new JsonArray()).DeepClone(),
                ["rewards"] = (task["rewards"] ?? new JsonArray()).DeepClone(),
            };
        }

        /// <summary>
        /// Claims a phase the kingdom's score reached and the player has not claimed: its reward
        /// items go to the bag and the task's section is answered.
        /// </summary>
        [ServerAction("activity:receiveKingdomTaskReward")]
        private void ReceiveKingdomTaskReward(JsonObject args, Reply reply)
        {
            JsonObject task = KingdomTask();
            long id = WorldNumber(args["id"]);
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            JsonObject phase = (task?["rewards"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault(r => WorldNumber(r["internal_id"]) == id);
            if (phase == null || now < WorldNumber(task["start_time"]) || now >= WorldNumber(task["end_time"]))
            {
                WorldError(reply, 1200160, "no such kingdom task phase running");
                return;
            }
            if (!(task["claimed"] is JsonArray claimed))
            {
                task["claimed"] = claimed = new JsonArray();
            }
            if (WorldNumber(task["progress"]) < WorldNumber(phase["kingdom_score_req"]) || claimed.Any(c => WorldNumber(c) == id))
            {
                WorldError(reply, 1200161, "the phase cannot be claimed");
                return;
            }
            claimed.Add(id);
            for (int i = 1; i <= 7; i++)
            {
                long item = WorldNumber(phase["reward_id_" + i]);
                long value = WorldNumber(phase["reward_value_" + i]);
                if (item > 0 && value > 0)
                {
                    EvItem(item, value, reply);
                }
            }
            reply.Payload = new JsonObject { ["kingdom_task"] = KingdomTaskSection(task) };
        }

        /// <summary>
        /// The kingdom's treasury house: its kingdom coin, the resources it holds and the logs of what
        /// the king gave out and what came in as tax (an empty treasury for a kingdom without one).
        /// </summary>
        [ServerAction("king:loadTreasuryHouseData")]
        private void LoadTreasuryHouseData(JsonObject args, Reply reply)
        {
            JsonNode treasury = _state.Section("world")["kingdom_treasury"]?[WorldNumber(args["kingdom_id"]).ToString()];
            reply.Payload = treasury != null ? treasury.DeepClone() : new JsonObject
            {
                ["kingdom_coin"] = 0,
                ["resource"] = new JsonObject(),
                ["assign_log"] = new JsonArray(),
                ["tax_log"] = new JsonArray(),
            };
        }
        /// <summary>The player's kingdom (the city's) and its wonder row, whose king_uid is the king.</summary>
        private JsonObject KingdomWonder(out long k)
        {
            long kingdom = WorldNumber((_state.Table("user_city")[0] as JsonObject)?["location"]?["k"]);
            k = kingdom;
            return (_state.Section("world")["wonder"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault(w => WorldNumber(w["world_id"]) == kingdom);
        }

        /// <summary>A kingdom's part of a "world" section keyed by kingdom id, made when missing.</summary>
        private JsonObject KingdomPart(string name, long k)
        {
            JsonObject world = _state.Section("world");
            if (!(world[name] is JsonObject all))
            {
                world[name] = all = new JsonObject();
            }
            if (!(all[k.ToString()] is JsonObject part))
            {
                all[k.ToString()] = part = new JsonObject();
            }
            return part;
        }

        /// <summary>A player of the kingdom: the player's own row or one of the world's players, or null.</summary>
        private JsonObject KingdomUser(long uid)
        {
            return _state.Table("user_info").OfType<JsonObject>().Concat((_state.Section("world")["users"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                .FirstOrDefault(u => WorldNumber(u["uid"]) == uid);
        }

        /// <summary>The cities of the kingdom: those of the server's players and the world's.</summary>
        private System.Collections.Generic.IEnumerable<JsonObject> KingdomCities()
        {
            return _state.Table("user_city").OfType<JsonObject>().Concat((_state.Section("world")["cities"] as JsonArray ?? new JsonArray()).OfType<JsonObject>());
        }

        /// <summary>
        /// The king gives a title of wonder_title (not the king's own) to a player of the kingdom, or
        /// takes it back with target 0 (the title stays vacant, uid 0); a title given or taken waits its
        /// cd before it can be given again. The answer is the kingdom's titles, title id to holder (uid,
        /// name, portrait, cd_time).
        /// </summary>
        [ServerAction("wonder:appointTitle")]
        private void AppointTitle(JsonObject args, Reply reply)
        {
            JsonObject wonder = KingdomWonder(out long k);
            string titleId = WorldNumber(args["title_id"]).ToString();
            JsonObject title = CityConfig("wonder_title", titleId);
            long target = WorldNumber(args["target_uid"]);
            JsonObject user = target == 0 ? null : KingdomUser(target);
            if (wonder == null || WorldNumber(wonder["king_uid"]) != _state.Uid)
            {
                WorldError(reply, 1200170, "only the king appoints titles");
                return;
            }
            if (title == null || titleId == "1" || (target != 0 && user == null))
            {
                WorldError(reply, 1200171, "no such title or player");
                return;
            }
            JsonObject titles = KingdomPart("wonder_titles", k);
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            long cd = now + WorldNumber(title["cd"]);
            if (target == 0)
            {
                titles[titleId] = new JsonObject { ["uid"] = 0, ["cd_time"] = cd };
            }
            else
            {
                if (WorldNumber(titles[titleId]?["uid"]) != 0 || now < WorldNumber(titles[titleId]?["cd_time"]) || titles.Any(t => WorldNumber(t.Value?["uid"]) == target))
                {
                    WorldError(reply, 1200172, "the title or the player is taken");
                    return;
                }
                titles[titleId] = new JsonObject
                {
                    ["uid"] = target,
                    ["name"] = (user["name"] ?? "").DeepClone(),
                    ["portrait"] = WorldNumber(user["portrait"]).ToString(),
                    ["cd_time"] = cd,
                };
            }
            reply.Payload = titles.DeepClone();
        }

        /// <summary>The titles of the kingdom "target_world_id" (the profile's title info): title id to holder (uid, name, portrait, cd_time).</summary>
        [ServerAction("wonder:loadTitleInfo")]
        private void LoadTitleInfo(JsonObject args, Reply reply)
        {
            reply.Payload = KingdomPart("wonder_titles", WorldNumber(args["target_world_id"])).DeepClone();
        }

        /// <summary>How often the king sent each wonder_package this reign (package internal id to count), and the multiplier of the packages' quota.</summary>
        [ServerAction("wonder:getKingGiftSentAmount")]
        private void KingGiftSentAmount(JsonObject args, Reply reply)
        {
            JsonObject sent = (JsonObject)(KingdomPart("king_gifts", WorldNumber(args["world_id"]))["sent"] ?? new JsonObject()).DeepClone();
            sent["multiplier"] = 1;
            reply.Payload = sent;
        }

        /// <summary>
        /// The king sends a wonder_package to another player of the kingdom while its quota
        /// (max_number) lasts: the count goes up and the gift is logged.
        /// </summary>
        [ServerAction("wonder:sendKingGiftPackage")]
        private void SendKingGiftPackage(JsonObject args, Reply reply)
        {
            JsonObject wonder = KingdomWonder(out long k);
            long packageId = WorldNumber(args["package_id"]);
            JsonObject package = CityConfigById("wonder_package", packageId);
            long target = WorldNumber(args["target_uid"]);
            JsonObject user = KingdomUser(target);
            if (wonder == null || WorldNumber(wonder["king_uid"]) != _state.Uid)
            {
                WorldError(reply, 1200180, "only the king sends gifts");
                return;
            }
            if (package == null || user == null || target == _state.Uid)
            {
                WorldError(reply, 1200181, "no such package or player");
                return;
            }
            JsonObject gifts = KingdomPart("king_gifts", k);
            if (!(gifts["sent"] is JsonObject sent))
            {
                gifts["sent"] = sent = new JsonObject();
            }
            long count = WorldNumber(sent[packageId.ToString()]);
            if (count >= WorldNumber(package["max_number"]))
            {
                WorldError(reply, 1200182, "the package's quota is used up");
                return;
            }
            sent[packageId.ToString()] = count + 1;
            if (!(gifts["log"] is JsonArray log))
            {
                gifts["log"] = log = new JsonArray();
            }
            log.Add(new JsonObject
            {
                ["sender_name"] = (KingdomUser(_state.Uid)?["name"] ?? "").DeepClone(),
                ["receiver_name"] = (user["name"] ?? "").DeepClone(),
                ["package_id"] = packageId,
                ["time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            });
        }

        /// <summary>The gifts the king of the player's kingdom sent, in the order sent: send time to sender, receiver and package.</summary>
        [ServerAction("wonder:loadKingGiftLog")]
        private void LoadKingGiftLog(JsonObject args, Reply reply)
        {
            KingdomWonder(out long k);
            JsonObject log = new JsonObject();
            foreach (JsonObject gift in (KingdomPart("king_gifts", k)["log"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                // Gifts sent in the same second keep a row each: the later one takes the next second free.
                long time = WorldNumber(gift["time"]);
                while (log[time.ToString()] != null)
                {
                    time++;
                }
                log[time.ToString()] = new JsonObject
                {
                    ["sender_name"] = gift["sender_name"]?.DeepClone(),
                    ["receiver_name"] = gift["receiver_name"]?.DeepClone(),
                    ["package_id"] = WorldNumber(gift["package_id"]),
                };
            }
            reply.Payload = log;
        }
        /// <summary>
        /// The king casts a king_skill on a player of the kingdom (params.target_uid): a skill that
        /// bans the target's troops marks the target's city with the skill's end (skill_param_1
        /// hours), answered as its "user_city" row; the skill then waits its cd.
        /// </summary>
        [ServerAction("king:castKingSkill")]
        private void CastKingSkill(JsonObject args, Reply reply)
        {
            JsonObject wonder = KingdomWonder(out long k);
            long skillId = WorldNumber(args["skill_id"]);
            JsonObject skill = CityConfigById("king_skill", skillId);
            long target = WorldNumber(args["params"]?["target_uid"]);
            JsonObject city = KingdomCities().FirstOrDefault(c => WorldNumber(c["uid"]) == target && WorldNumber(c["location"]?["k"]) == k);
            if (wonder == null || WorldNumber(wonder["king_uid"]) != _state.Uid)
            {
                WorldError(reply, 1200190, "only the king casts king skills");
                return;
            }
            if (skill == null || city == null)
            {
                WorldError(reply, 1200191, "no such skill or target city in the kingdom");
                return;
            }
            JsonObject casts = KingdomPart("king_skills", k);
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if (now < WorldNumber(casts[skillId.ToString()]))
            {
                WorldError(reply, 1200192, "the skill is cooling down");
                return;
            }
            casts[skillId.ToString()] = now + WorldNumber(skill["cd"]);
            if (skill["skill_type"]?.ToString() == "send_troop_forbidden")
            {
                if (!(city["kill_skill_end_time"] is JsonObject ends))
                {
                    city["kill_skill_end_time"] = ends = new JsonObject();
                }
                ends[skillId.ToString()] = now + (long)(double.Parse(skill["skill_param_1"].ToString(), System.Globalization.CultureInfo.InvariantCulture) * 3600);
                WorldSetRow(reply, "user_city", city);
            }
        }
    

        /// <summary>
        /// The items a lord who moves to another kingdom uses up before the move, as the relocation
        /// screen lists them ("ids"; "unused_ids" are those it may keep unused): the resource items
        /// held, whose resources the city then carries.
        /// </summary>
        [ServerAction("kingdomMigrate:getQuickItemIds")]
        private void MigrateQuickItemIds(JsonObject args, Reply reply)
        {
            reply.Payload = new JsonObject { ["ids"] = new JsonArray(MigrateQuickItems().Select(id => (JsonNode)id).ToArray()), ["unused_ids"] = new JsonArray() };
        }

        /// <summary>Uses every quick-use item held, as the bag uses them.</summary>
        [ServerAction("kingdomMigrate:quickUseItem")]
        private void MigrateQuickUseItem(JsonObject args, Reply reply)
        {
            foreach (long itemId in MigrateQuickItems())
            {
                long amount = WorldNumber(BagRow(itemId)?["quantity"]);
                if (amount > 0 && LordTakeItem(itemId, amount, reply))
                {
                    LordItemEffect(itemId, amount, new JsonObject(), reply);
                }
            }
            reply.Payload = new JsonObject { ["ids"] = new JsonArray(), ["unused_ids"] = new JsonArray() };
        }

        private System.Collections.Generic.List<long> MigrateQuickItems()
        {
            return _state.Table("user_consumable").OfType<JsonObject>().Where(r => WorldNumber(r["uid"]) == _state.Uid && WorldNumber(r["quantity"]) > 0)
                .Select(r => WorldNumber(r["item_id"])).Where(id => Text(LordConfigRow("items", id)?[8]) == "resources").ToList();
        }

        /// <summary>
        /// While the seed's relocation ("world"."migration") runs, the event list carries it for the
        /// kingdoms that may be left ("migrate_out") and joined ("migrate_in"): the kingdoms (with their
        /// war state), the stronghold level to pass and the days since sign-up.
        /// </summary>
        private void MigrationListing(JsonObject payload, long now)
        {
            if (!(_state.Section("world")["migration"] is JsonObject migration))
            {
                return;
            }
            foreach (string key in new[] { "migrate_out", "migrate_in" })
            {
                payload[key] = new JsonObject
                {
                    ["start_time"] = now - 86400,
                    ["end_time"] = now + 3 * 86400,
                    ["kingdom_list"] = migration[key].DeepClone(),
                    ["stronghold_level"] = WorldNumber(migration["stronghold_level"]),
                    ["min_reg_time"] = WorldNumber(migration["min_reg_time"]),
                };
            }
        }

        /// <summary>
        /// The relocation item moves the city to the free tile sent in a kingdom the relocation lets
        /// lords join, and the lord with it: the kingdom left goes into its history (with the tile it
        /// left), and the way back stays open for the seed's go_back_seconds. A taken tile gives the
        /// item back.
        /// </summary>
        private bool MigrateItemEffect(string type, long itemId, long amount, JsonObject args, Reply reply)
        {
            if (type != "kingdom_relocate")
            {
                return false;
            }
            JsonObject user = LordRow(_state.Table("user_info"), "uid", _state.Uid);
            JsonObject city = _state.Table("user_city").OfType<JsonObject>().FirstOrDefault(c => WorldNumber(c["uid"]) == _state.Uid);
            JsonObject migration = _state.Section("world")["migration"] as JsonObject;
            long k = WorldNumber(args["kingdom_id"]);
            JsonObject spot = new JsonObject { ["k"] = k, ["x"] = WorldNumber(args["map_x"]), ["y"] = WorldNumber(args["map_y"]) };
            long from = WorldNumber(user["world_id"]);
            if (migration?["migrate_in"]?[k.ToString()] == null || k == from || !TeleportFree(spot, city))
            {
                LordGiveItem(itemId, amount, reply);
                WorldError(reply, 1400040, "the place is taken");
                return true;
            }
            JsonObject relocation = (JsonObject)user["relocation"];
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            ((JsonArray)relocation["history"]).Add(new JsonObject { ["kingdom_id"] = from, ["level"] = WorldNumber(city["level"]), ["leave_time"] = now, ["power_rank"] = 0, ["location"] = city["location"].DeepClone() });
            relocation["go_back_time"] = now + WorldNumber(migration["go_back_seconds"]);
            user["last_world_id"] = from;
            user["world_id"] = k;
            user["current_world_id"] = k;
            WorldSetRow(reply, "user_info", user);
            TeleportMoveCity(city, spot, reply);
            return true;
        }

        /// <summary>
        /// A lord who moved goes back to the kingdom it came from while the way back is open (the
        /// relocation's go_back_time): its kingdom is the last one of its history again, and its city
        /// goes back to the tile it left there.
        /// </summary>
        [ServerAction("kingdomMigrate:goBack")]
        private void MigrateGoBack(JsonObject args, Reply reply)
        {
            JsonObject user = _state.Table("user_info")[0] as JsonObject;
            JsonObject relocation = user?["relocation"] as JsonObject;
            JsonArray history = relocation?["history"] as JsonArray;
            if (history == null || history.Count == 0 || DateTimeOffset.UtcNow.ToUnixTimeSeconds() > WorldNumber(relocation["go_back_time"]))
            {
                WorldError(reply, 1200170, "no way back");
                return;
            }
            JsonNode from = history[history.Count - 1];
            JsonObject city = _state.Table("user_city").OfType<JsonObject>().FirstOrDefault(c => WorldNumber(c["uid"]) == _state.Uid);
            JsonObject home = from["location"] as JsonObject;
            if (home != null && !TeleportFree(home, city))
            {
                WorldError(reply, 1400040, "the place is taken");
                return;
            }
            if (home != null)
            {
                TeleportMoveCity(city, home, reply);
            }
            user["world_id"] = WorldNumber(from["kingdom_id"]);
            user["current_world_id"] = WorldNumber(from["kingdom_id"]);
            history.RemoveAt(history.Count - 1);
            relocation["go_back_time"] = 0;
            WorldSetRow(reply, "user_info", user);
        }

        /// <summary>The kingdoms the lord lived in before (its relocation history), as "history".</summary>
        [ServerAction("kingdomMigrate:getKingdomHistory")]
        private void MigrateKingdomHistory(JsonObject args, Reply reply)
        {
            JsonArray history = new JsonArray();
            foreach (JsonObject left in ((_state.Table("user_info")[0] as JsonObject)?["relocation"]?["history"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                history.Add(new JsonObject { ["kingdom_id"] = WorldNumber(left["kingdom_id"]), ["time"] = WorldNumber(left["leave_time"]), ["level"] = WorldNumber(left["level"]), ["rank"] = WorldNumber(left["power_rank"]) });
            }
            reply.Payload = new JsonObject { ["history"] = history };
        }

        /// <summary>The abyss event's schedule and the lord's sign-up, as the event list's "abyss" section.</summary>
        private void AbyssListing(JsonObject payload)
        {
            payload["abyss"] = new JsonObject { ["config"] = WorldAbyss()["config"].DeepClone(), ["reg_info"] = WorldAbyss()["reg_info"]?.DeepClone() };
        }
    }
}
