using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// Job 4: the master data and the asset list come with users/status and are kept encrypted; assets download by
	// byte range from the list's URL, are checked, decrypted and loaded as textures and bundles.
	[Collection("GameServer")]
	public class DownloadTests
	{
		readonly GameServer.Server server;

		public DownloadTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		static void StepUntil(Func<bool> done)
		{
			for (var clock = Stopwatch.StartNew(); !done() && clock.Elapsed.TotalSeconds < 20; Thread.Sleep(1))
				Engine.Step(1f / 30f);
			Assert.True(done());
		}

		// What ClientResourceManager.GetResource hands to its callback.
		static ClientResourceError Get(string resourceId)
		{
			bool done = false;
			ClientResourceError error = null;
			SG2Instance.ClientResource.GetResource(resourceId, (request, e, path) => { error = e; done = true; });
			StepUntil(() => done);
			return error;
		}

		[Fact]
		public void ListsAreKeptAndAssetsDownloadDecryptAndLoad()
		{
			string dataPath = QuestPlayTests.Boot(server);
			var preregister = new UserPreRegisterAPI();
			Assert.Null(QuestPlayTests.Run(preregister));
			SG2Instance.UserAccount.SetGuestAuthToken(preregister.Response.authToken);
			QuestPlayTests.Status();

			// Relaunched: both lists load back from their encrypted files, and a later status sends their versions.
			QuestPlayTests.Boot(server, dataPath);
			Assert.Equal("Gunner", SG2Instance.Master.Data.characters[101].name["en"]);
			Assert.Equal(server.Master.Assets.files.Count, SG2Instance.MasterAsset.Data.files.Count);
			SG2Instance.User.Data.ForgetValuesUpdateTimes();
			var status = new UserStatusAPI();
			Assert.Equal("1", status.Request.master);
			Assert.Equal("1", status.Request.assets);

			// As the scenes carry them: the managers found by name load through ClientResourceManager.
			new GameObject("TextureResourceManager").AddComponent<TextureResourceManager>();
			new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
			TextureResourceHandle texture = null;
			TextureResourceManager.Instance.Load("characters/101/card.jpg", false, true, h => texture = h);
			var scenario = new TextAsset(new byte[0]);
			Engine.RegisterAssetBundle(Encoding.UTF8.GetBytes("placeholder scenarios/1.u3d"), scenario);
			AssetBundleHandle bundle = null;
			AssetBundleManager.Instance.Load("scenarios/1.u3d", null, null, true, false, h => bundle = h);
			StepUntil(() => texture != null && bundle != null);
			Assert.Equal(1, texture.Obj.ImageWidth);
			Assert.Same(scenario, bundle.Obj);
			Assert.True(SG2Instance.ClientResource.HasResource("scenarios/1.u3d"));

			// A newer list with another checksum asks for the file again; what arrives must match the list.
			MasterAssetFileData old = SG2Instance.MasterAsset.GetResourceById("scenarios/1.u3d");
			var file = new MasterAssetFileData { id = old.id, urlIndex = old.urlIndex, start = old.start, length = old.length, checksum = "0123456789abcdef0123456789abcdef" };
			SG2Instance.MasterAsset.Data.files[file.id] = file;
			Assert.False(SG2Instance.ClientResource.HasResource("scenarios/1.u3d"));
			Assert.Equal("checksum_error", Get("scenarios/1.u3d").Code);
			Assert.False(SG2Instance.ClientResource.HasResource("scenarios/1.u3d"));

			// A range the server cannot serve is no partial content (416); an id not on the list is not fetched.
			file.start = (uint)server.Master.Pack.Length;
			ClientResourceError error = Get("scenarios/1.u3d");
			Assert.Equal("response_read", error.Code);
			Assert.Equal(416L, error.Extra);
			Assert.Equal("resource_not_found", Get("scenarios/nothing.u3d").Code);
		}
	}
}
