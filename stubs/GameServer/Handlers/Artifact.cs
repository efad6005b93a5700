// Stand-in for the game server's artifact actions beyond wearing (World.cs): the kingdom's artifacts
// and their bearers, replacing a worn one, the artifact shop (its config and the kept special sale)
// and casting a worn artifact's skill (its config's active effect and cooldown).
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public sealed partial class GameHandlers
    {
        /// <summary>The kingdom's artifacts (the config's lasting ones), each with its bearer's name and city.</summary>
        [ServerAction("Artifact:loadArtifact")]
        private void LoadArtifacts(JsonObject args, Reply reply)
        {
            JsonArray list = new JsonArray();
            foreach (var config in LordConfigTable("artifact").Where(c => c.Key != "headers" && Text((c.Value as JsonArray)?[9]) != "time"))
            {
                JsonObject row = new JsonObject { ["artifact_id"] = long.Parse(config.Key) };
                JsonObject held = _state.Table("artifact").OfType<JsonObject>().FirstOrDefault(a => WorldNumber(a["artifact_id"]) == long.Parse(config.Key) && WorldNumber(a["world_id"]) == WorldNumber(args["world_id"]));
                JsonObject city = held == null ? null : _state.Table("user_city").OfType<JsonObject>().FirstOrDefault(c => WorldNumber(c["uid"]) == WorldNumber(held["owner_uid"]));
                if (city != null)
                {
                    row["owner_uid"] = WorldNumber(held["owner_uid"]);
                    row["username"] = Text(_state.Table("user_info").OfType<JsonObject>().FirstOrDefault(u => WorldNumber(u["uid"]) == WorldNumber(held["owner_uid"]))?["name"]);
                    row["map_x"] = WorldNumber(city["location"]?["x"]);
                    row["map_y"] = WorldNumber(city["location"]?["y"]);
                    row["current_world_id"] = WorldNumber(city["location"]?["k"]);
                }
                list.Add(row);
            }
            reply.Payload = list;
        }

        /// <summary>Wears the new artifact in place of the worn one of its slot.</summary>
        [ServerAction("Artifact:replaceArtifact")]
        private void ReplaceArtifact(JsonObject args, Reply reply)
        {
            JsonObject artifacts = WorldHeroArtifacts(new JsonObject { ["world_id"] = WorldNumber(args["world_id"]), ["artifact_id"] = WorldNumber(args["new_artifact_id"]) }, reply, out string slot);
            if (artifacts == null)
            {
                return;
            }
            if (WorldNumber(artifacts[slot]) != WorldNumber(args["old_artifact_id"]))
            {
                WorldError(reply, 1200142, "the artifact is not worn");
                return;
            }
            artifacts[slot] = WorldNumber(args["new_artifact_id"]);
            WorldSetRow(reply, "user_hero", _state.Table("user_hero").OfType<JsonObject>().First(h => WorldNumber(h["uid"]) == _state.Uid));
        }

        /// <summary>The kept special sale of the artifact shop (slot to offer).</summary>
        [ServerAction("Artifact:loadArtifactSale")]
        private void LoadArtifactSale(JsonObject args, Reply reply)
        {
            reply.Payload = new JsonObject { ["artifact_sale"] = _state.Section("artifact_sale").DeepClone() };
        }

        /// <summary>
        /// Buys a time-limited artifact of the shop's row: a live special sale of that row asks its price
        /// (and has one less left), else the row's price; the city gets the artifact until its hours end.
        /// </summary>
        [ServerAction("Artifact:buyArtifact")]
        private void BuyArtifact(JsonObject args, Reply reply)
        {
            JsonArray shop = LordConfigRow("artifact_shop", WorldNumber(args["config_id"]));
            JsonArray artifact = shop == null ? null : LordConfigRow("artifact", WorldNumber(shop[1]));
            JsonObject city = _state.Table("user_city").OfType<JsonObject>().FirstOrDefault(c => WorldNumber(c["uid"]) == _state.Uid);
            long now = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            JsonObject sale = _state.Section("artifact_sale").Select(s => s.Value as JsonObject)
                .FirstOrDefault(s => WorldNumber(s?["config_id"]) == WorldNumber(args["config_id"]) && WorldNumber(s["amount"]) > 0 && WorldNumber(s["end_time"]) > now);
            if (artifact == null || city == null)
            {
                WorldError(reply, 1200150, "no such artifact for sale");
                return;
            }
            if (!LordGold(-(sale == null ? WorldNumber(shop[2]) : WorldNumber(sale["price"])), reply))
            {
                WorldError(reply, 1200151, "not enough gold");
                return;
            }
            if (sale != null)
            {
                sale["amount"] = WorldNumber(sale["amount"]) - 1;
            }
            if (!(city["artifacts_limited"] is JsonArray limited))
            {
                city["artifacts_limited"] = limited = new JsonArray();
            }
            long index = limited.Select(a => WorldNumber(a?["purchased_index"])).DefaultIfEmpty(0).Max() + 1;
            limited.Add(new JsonObject { ["purchased_index"] = index, ["artifact_id"] = WorldNumber(shop[1]), ["cd_time"] = 0, ["end_time"] = now + (long)(double.Parse(Text(artifact[10])) * 3600), ["release_count"] = 0 });
            WorldSetRow(reply, "user_city", city);
            reply.Payload = new JsonObject { ["artifact_sale"] = _state.Section("artifact_sale").DeepClone() };
        }

        /// <summary>
        /// Casts the skill of a worn artifact that is not cooling down: its config's active effect is done
        /// (the time hammer takes its value's seconds off the job sent) and its cooldown starts.
        /// </summary>
        [ServerAction("Artifact:castSkill")]
        private void CastArtifactSkill(JsonObject args, Reply reply)
        {
            long id = WorldNumber(args["artifact_id"]);
            JsonArray config = LordConfigRow("artifact", id);
            JsonObject row = _state.Table("artifact").OfType<JsonObject>().FirstOrDefault(a => WorldNumber(a["artifact_id"]) == id && WorldNumber(a["world_id"]) == WorldNumber(args["world_id"]) && WorldNumber(a["owner_uid"]) == _state.Uid);
            JsonObject hero = _state.Table("user_hero").OfType<JsonObject>().FirstOrDefault(h => WorldNumber(h["uid"]) == _state.Uid);
            long now = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if (config == null || row == null || !((hero?["artifacts"] as JsonObject)?.Any(a => WorldNumber(a.Value) == id) ?? false))
            {
                WorldError(reply, 1200140, "no such artifact worn");
                return;
            }
            if (WorldNumber(row["cd_end_time"]) > now)
            {
                WorldError(reply, 1200143, "the artifact is cooling down");
                return;
            }
            if (Text(config[5]) == "time_hammer")
            {
                JsonObject job = JobRow(WorldNumber(args["job_id"]));
                if (job == null)
                {
                    WorldError(reply, 1200144, "no such job");
                    return;
                }
                SpeedUpJob(reply, job, WorldNumber(config[8]));
            }
            row["cd_end_time"] = now + WorldNumber(config[6]);
            WorldSetRow(reply, "artifact", row);
        }
    }
}
