using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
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
			string dataPath = QuestPlayTests.Boot();
			var preregister = new UserPreRegisterAPI();
			Assert.Null(QuestPlayTests.Run(preregister));
			SG2Instance.UserAccount.SetGuestAuthToken(preregister.Response.authToken);
			QuestPlayTests.Status();

			// Relaunched: both lists load back from their encrypted files, and a later status sends their versions.
			QuestPlayTests.Boot(dataPath);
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

		// Job 4: no byte of a cut run is reused (the download is kept in memory and written whole); what such a run
		// leaves under resources/ (a half file with no record, a .tmp) is fetched again whole, as the download popup counts it.
		[Fact]
		public void LeftoversOfACutRunAreFetchedAgainWholeAndThePopupReachesTheEnd()
		{
			string dataPath = QuestPlayTests.Boot();
			var preregister = new UserPreRegisterAPI();
			Assert.Null(QuestPlayTests.Run(preregister));
			SG2Instance.UserAccount.SetGuestAuthToken(preregister.Response.authToken);
			QuestPlayTests.Status();
			string id = "scenarios/1.u3d", path = Path.Combine(dataPath, "resources", MD5.Hash(id));
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, "placeholder sce");
			File.WriteAllText(path + ".tmp", new string('x', 100));
			Assert.False(SG2Instance.ClientResource.HasResource(id));

			// The popup as ScreenController opens it: the menu's blank prefab carrying the widgets it sets.
			MenuController controller = QuestPlayTests.Menu();
			controller.downloadPrefab.GetComponent<DownloadPopup>().localizedProgressCounter.I18nKey = "popup.detail.download.progress_counter";

			DownloadPopup popup = null;
			ClientResourceError error = new ClientResourceError("not_done", 0);
			Assert.False(controller.DownloadResourcesWithPopup(new List<string> { id }, true, true, (e, states, p) => { error = e; popup = p; }));
			StepUntil(() => popup != null);
			Assert.Null(error);
			Assert.Equal("placeholder " + id, File.ReadAllText(path));
			Assert.False(File.Exists(path + ".tmp"));
			Assert.True(SG2Instance.ClientResource.HasResource(id));
			Assert.Equal((int)SG2Instance.ClientResource.GetResourceSize(id), popup.TotalBytes);
			Assert.Equal(popup.TotalBytes, popup.CurrentBytes);
			Assert.Equal(1, popup.CurrentFiles);
			Assert.Equal(1f, popup.progressBar.fillAmount);
			Assert.Equal(100, popup.localizedProgressCounter.I18nParameters[0]);
		}
	}
}
