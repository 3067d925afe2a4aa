// Stand-in for the game's API server (api.php): answers the game's requests in process,
// from its catalogue (GameServer/catalogue.json) and the players it stores (a JSON state file).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace GameServer
{
	public class ApiServer : HttpMessageHandler
	{
		const string SALT = "API_SALT_PLACEHOLDER";
		const int SLOTS = 4;
		const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";
		static readonly byte[] placeholderImage = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

		class Player
		{
			public string id;
			public string fbId = "";
			public string createDate;
			public List<string> purchases = new List<string>();
			public Dictionary<string, JsonNode> tables = new Dictionary<string, JsonNode>();
		}

		readonly string statePath;
		readonly JsonNode catalogue;
		readonly Dictionary<string, Player> players = new Dictionary<string, Player>();

		public ApiServer(string stateFilePath)
		{
			statePath = stateFilePath;
			catalogue = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "GameServer", "catalogue.json")));
			if (statePath != null && File.Exists(statePath))
			{
				players = JsonSerializer.Deserialize<Dictionary<string, Player>>(File.ReadAllText(statePath), options);
			}
		}

		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			return Task.FromResult(Send(request, cancellationToken));
		}

		protected override HttpResponseMessage Send(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			Uri uri = request.RequestUri;
			if (request.Method == HttpMethod.Post && uri.AbsolutePath.EndsWith("/api.php"))
			{
				string body = request.Content == null ? "" : new StreamReader(request.Content.ReadAsStream()).ReadToEnd();
				string answer = answerApi(HttpUtility.ParseQueryString(uri.Query)["hash"], HttpUtility.ParseQueryString(body)["data"]);
				return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(answer, Encoding.UTF8, "application/json") };
			}
			if (request.Method == HttpMethod.Get && uri.AbsoluteUri.StartsWith((string)catalogue["urls"]["motd_image_base_url"]))
			{
				return new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(placeholderImage) };
			}
			return new HttpResponseMessage(HttpStatusCode.NotFound);
		}

		string answerApi(string hash, string data)
		{
			if (data == null || hash != Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(data + SALT))))
			{
				return error("bad hash");
			}
			JsonNode response;
			string command = "";
			try
			{
				JsonObject request = JsonNode.Parse(data).AsObject();
				command = request["command"]?.GetValue<string>() ?? "";
				response = answer(command, key => request[key]?.GetValue<string>() ?? "");
			}
			catch (Exception e)
			{
				return error(command + ": " + e.Message);
			}
			return response == null ? error("cannot do " + command + " with this data") : new JsonObject { ["response"] = response }.ToJsonString();
		}

		static string error(string message)
		{
			return new JsonObject { ["error"] = message }.ToJsonString();
		}

		// Null means the request names no known player (or lacks what the command needs).
		JsonNode answer(string command, Func<string, string> arg)
		{
			Player player = players.GetValueOrDefault(arg("playerId"));
			switch (command)
			{
				case "createPlayer":
					return new JsonObject { ["playerId"] = createPlayer().id };
				case "getTimestamp":
					return new JsonObject { ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
				case "swapStartup":
					return startup(player ?? createPlayer(), JsonNode.Parse(arg("gameInfo")).AsObject());
				case "saveGame":
				{
					if (player == null)
					{
						return null;
					}
					SortedSet<int> needsFullSync = new SortedSet<int>();
					foreach (KeyValuePair<string, JsonNode> table in JsonNode.Parse(arg("data")).AsObject())
					{
						if (table.Value is JsonObject)
						{
							player.tables[table.Key] = table.Value.DeepClone();
						}
						else
						{
							needsFullSync.Add(slotOf(table.Key));
						}
					}
					save();
					return new JsonObject
					{
						["disconnectFB"] = arg("fbId") != "" && arg("fbId") != player.fbId,
						["needsFullSync"] = new JsonArray(needsFullSync.Select(n => (JsonNode)n).ToArray())
					};
				}
				case "getGame":
					return player == null ? null : new JsonObject { ["data"] = slotData(player, slot => true) };
				case "addPurchase":
				{
					if (player == null || arg("productId") == "")
					{
						return null;
					}
					player.purchases.Add(arg("productId"));
					save();
					return new JsonObject();
				}
				case "connectFB":
				{
					string fbId = arg("fbId");
					Player owner = players.Values.FirstOrDefault(p => fbId != "" && p.fbId == fbId);
					if (owner != null && owner != player && arg("chosenPlayerId") == "")
					{
						return new JsonObject { ["existingPlayerId"] = owner.id };
					}
					Player target = arg("chosenPlayerId") == "" ? player : players.GetValueOrDefault(arg("chosenPlayerId"));
					if (target == null || fbId == "")
					{
						return null;
					}
					if (owner != null)
					{
						owner.fbId = "";
					}
					target.fbId = fbId;
					save();
					return new JsonObject { ["newPlayerId"] = target.id };
				}
				default:
					throw new ArgumentException("unknown command");
			}
		}

		// Slots where the server's Globals Timestamp is newer (or the client has none) go out as
		// serverData; slots where the client's is newer (or the server has none) are asked for.
		JsonObject startup(Player player, JsonObject gameInfo)
		{
			HashSet<int> newerHere = new HashSet<int>();
			JsonArray slotsToSync = new JsonArray();
			for (int n = 0; n < SLOTS; n++)
			{
				JsonNode clientGlobals = gameInfo["Slot_" + n]?["Globals_" + n];
				long? client = clientGlobals == null ? null : toLong(clientGlobals["Timestamp"]);
				long? server = player.tables.TryGetValue("Globals_" + n, out JsonNode globals) ? toLong((globals["rows"] as JsonArray)?.FirstOrDefault()?["Timestamp"]) : null;
				if (server != null && (client == null || server > client))
				{
					newerHere.Add(n);
				}
				if (client != null && (server == null || client > server))
				{
					slotsToSync.Add(n);
				}
			}
			string now = DateTime.UtcNow.ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
			return new JsonObject
			{
				["player"] = new JsonObject { ["playerId"] = player.id, ["fbId"] = player.fbId, ["createDate"] = player.createDate },
				["system"] = new JsonObject
				{
					["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
					["serverTime"] = now,
					["urls"] = catalogue["urls"].DeepClone(),
					["latestVersionAndroid"] = catalogue["latestVersionAndroid"].DeepClone()
				},
				["isPurchaser"] = player.purchases.Count > 0,
				["gameData"] = new JsonObject { ["serverData"] = slotData(player, newerHere.Contains), ["slotsToSync"] = slotsToSync },
				["products"] = catalogue["products"].DeepClone(),
				["motd"] = catalogue["motd"].DeepClone()
			};
		}

		// The player's tables as {"Slot_<n>": {"<key>": <table>}}.
		static JsonObject slotData(Player player, Func<int, bool> include)
		{
			JsonObject data = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> table in player.tables)
			{
				int slot = slotOf(table.Key);
				if (include(slot))
				{
					data["Slot_" + slot] ??= new JsonObject();
					data["Slot_" + slot][table.Key] = table.Value.DeepClone();
				}
			}
			return data;
		}

		static int slotOf(string key)
		{
			return int.Parse(key.Substring(key.LastIndexOf('_') + 1), CultureInfo.InvariantCulture);
		}

		static long toLong(JsonNode node)
		{
			return long.TryParse(node?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long value) ? value : 0;
		}

		Player createPlayer()
		{
			Player player = new Player
			{
				id = (players.Count + 1).ToString(CultureInfo.InvariantCulture),
				createDate = DateTime.UtcNow.ToString(DATE_FORMAT, CultureInfo.InvariantCulture)
			};
			players[player.id] = player;
			save();
			return player;
		}

		void save()
		{
			if (statePath != null)
			{
				File.WriteAllText(statePath, JsonSerializer.Serialize(players, options));
			}
		}
	}
}
