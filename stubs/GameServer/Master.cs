// Stand-in for the game's API and download server: master.json read as the game's SG2.MasterData, the
// server's own parts of that file, and the asset list with its blank placeholder files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using SG2;

namespace GameServer
{
	public class Master
	{
		public const string AssetUrl = "http://api.game-server.example:3002/assets/";

		// 1x1 blank PNG, the placeholder of every texture.
		static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

		// The server's own parts of master.json: each quest's battles, the rewards it hands out, the asset list.
		public class Extras
		{
			public Dictionary<uint, DungeonBattles> dungeons;
			public uint startStones;
			public UserRewardDataMap loginBonus, cumulativeLoginBonus;
			public MasterRewardData inviteReward;
			public Dictionary<string, MasterRewardData> serialCodes;
			public List<string> assets;
		}

		public class DungeonBattles { public Dictionary<uint, QuestBattles> quests; }

		public class QuestBattles { public UserBattleData[] battles; }

		public readonly MasterData Data;
		public readonly Extras Own;
		readonly string json;
		MasterAssetData assets;
		byte[] pack;

		public Master(string json)
		{
			this.json = json;
			Data = Read<MasterData>();
			Own = Read<Extras>();
		}

		public static string BuiltIn()
		{
			using (Stream stream = typeof(Master).Assembly.GetManifestResourceStream("master.json"))
			using (var reader = new StreamReader(stream))
				return reader.ReadToEnd();
		}

		// A fresh copy, so that what an answer carries is never the server's own object.
		public T Read<T>()
		{
			var options = new JsonSerializerOptions { IncludeFields = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
			return JsonSerializer.Deserialize<T>(json, options);
		}

		public UserBattleData[] Battles(uint dungeonId, uint questId)
		{
			DungeonBattles dungeon;
			QuestBattles quest;
			if (!Own.dungeons.TryGetValue(dungeonId, out dungeon) || !dungeon.quests.TryGetValue(questId, out quest)) return new UserBattleData[0];
			return quest.battles ?? new UserBattleData[0];
		}

		public MasterAssetData Assets { get { Build(); return assets; } }

		// Every file of the asset list, one after another, each encrypted as ClientResourceManager decrypts it.
		public byte[] Pack { get { Build(); return pack; } }

		void Build()
		{
			lock (this)
			{
				if (assets != null) return;
				var ids = new List<string>();
				foreach (string pattern in Own.assets)
					foreach (string id in Expand(pattern))
						if (!ids.Contains(id)) ids.Add(id);
				AESCrypt crypt = Keys.Download();
				var files = new MasterAssetFileDataMap();
				var all = new MemoryStream();
				foreach (string id in ids)
				{
					bool texture = id.EndsWith(".png") || id.EndsWith(".jpg");
					byte[] bytes = crypt.Encrypt(texture ? BlankPng : Encoding.UTF8.GetBytes("placeholder " + id));
					files[id] = new MasterAssetFileData { id = id, urlIndex = 0, start = (uint)all.Length, length = (uint)bytes.Length, checksum = TextUtils.ByteArrayToHexString(MD5.HashBytes(bytes)) };
					all.Write(bytes, 0, bytes.Length);
				}
				pack = all.ToArray();
				assets = new MasterAssetData { version = Data.version, urls = new MasterAssetUrlData { AssetUrl + Data.version }, files = files };
			}
		}

		IEnumerable<string> Expand(string pattern)
		{
			var values = new List<uint>();
			string key = pattern.Contains("{") ? pattern.Substring(pattern.IndexOf('{'), pattern.IndexOf('}') - pattern.IndexOf('{') + 1) : null;
			if (key == "{character}") values.AddRange(Data.characters.Keys);
			if (key == "{enemy}") values.AddRange(Data.enemies.Keys);
			if (key == "{gacha}") values.AddRange(Data.gachas.Keys);
			foreach (KeyValuePair<uint, MasterDungeonData> dungeon in Data.dungeons)
			{
				if (key == "{dungeon}") values.Add(dungeon.Key);
				if (key == "{icon}") values.Add(dungeon.Value.iconId);
				if (key == "{hunt}" && dungeon.Value.hunt != null) values.Add(dungeon.Key);
				foreach (MasterQuestData quest in dungeon.Value.quests.Values)
				{
					if (key == "{scenario}") values.Add(quest.scenarioId);
					if (key == "{bgm}") { values.Add(quest.mainBgmId); values.Add(quest.bossBgmId); }
				}
			}
			if (key == null) yield return pattern;
			foreach (uint value in values) yield return pattern.Replace(key, value.ToString());
		}
	}
}
