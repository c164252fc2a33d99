// The placeholder bundles' contents, as the art would fill them: each bundle on the asset list holds a blank asset of
// the kind the code loads from it, under the name it asks for. Motions the battle waits on carry their events.
using System;
using System.Reflection;
using System.Text;
using UnityEngine;
using SG2;
using Object = UnityEngine.Object;

namespace Player
{
	public static class Bundles
	{
		static readonly string[] AllyAnimations = { "idle", "run", "attack1", "back", "damage", "damaged", "attack_pose", "skill_attack", "ride_on", "ride", "win", "die" };

		// The blank assets' root: a bundle's asset is no scene object, it lasts while its bundle does (across scene loads).
		static GameObject root;

		// The server stand-in's placeholder file of an asset is its id's text: the bundle made from it holds the blank asset.
		// Registered once, when the asset list is known.
		public static void Register()
		{
			if (root != null || SG2Instance.MasterAsset == null || SG2Instance.MasterAsset.Data == null) return;
			root = new GameObject("Bundles");
			root.SetActive(false);
			Object.DontDestroyOnLoad(root);
			foreach (string id in SG2Instance.MasterAsset.Data.files.Keys)
			{
				Object asset = Blank(id, root.transform);
				if (asset == null) continue;
				// A BGM's bundle holds its blank clip as "bgm" and a second blank clip named "bgm_loop" (a quest's loop, the
				// theme song): both names the game asks for.
				Object[] assets = asset is AudioClip ? new Object[] { asset, new AudioClip { name = "bgm_loop" } } : new Object[] { asset };
				Engine.RegisterAssetBundle(Encoding.UTF8.GetBytes("placeholder " + id), asset, assets);
			}
			Defaults(root);
		}

		static Object Blank(string id, Transform prefabs)
		{
			if (id.StartsWith("sounds/bgm/")) return new AudioClip { name = "bgm" };
			if (id.StartsWith("characters/") && id.EndsWith("/battle.u3d")) return Character(prefabs);
			if (id.StartsWith("enemies/")) return Enemy(prefabs);
			if (id.StartsWith("scenarios/")) return Scenario(prefabs);
			if (id.StartsWith("effects/"))
			{
				// A unit's effect (a weapon's hit, its blood) lasts 2 s so that a skill's three hits (0.6 s) land before the
				// enemy's hit effect ends the skill, at 38% of it (WeaponController, through EnemyController.OnDamaged).
				GameObject effect = Particle(prefabs, System.IO.Path.GetFileNameWithoutExtension(id));
				effect.GetComponent<ParticleSystem>().duration = 2f;
				return effect;
			}
			return null;
		}

		static GameObject Character(Transform prefabs)
		{
			GameObject go = Scenes.Node(prefabs, "character");
			Transform body = Unit(go.transform, AllyAnimations);
			Scenes.Node(body, "Weapon", typeof(WeaponController));
			AllyController ally = go.AddComponent<AllyController>();
			ally.attackMotion = Motion("damage", "complete");
			// The weapon's hit, its second effect and its blood: bundles on the asset list.
			ally.effects = "99/1/1,99/1/2,99/1/3";
			return go;
		}

		static GameObject Enemy(Transform prefabs)
		{
			GameObject go = Scenes.Node(prefabs, "enemy");
			Transform body = Unit(go.transform, "idle", "attack1", "damage", "damaged", "die");
			Scenes.Node(body.parent, "Target", typeof(BoxCollider));
			Scenes.Node(go.transform, "Status");
			EnemyController enemy = go.AddComponent<EnemyController>();
			enemy.attackMotion = Motion("damage", "complete");
			enemy.damageMotion = Motion(null, "complete");
			enemy.dieMotion = Motion(null, "complete");
			return go;
		}

		// Base/Body (a sprite and its animations, each a frame) and Base/Shadow; the body is returned.
		static Transform Unit(Transform parent, params string[] animations)
		{
			Transform b = Scenes.Node(parent, "Base").transform;
			Scenes.Node(b, "Shadow", typeof(UISprite));
			GameObject body = Scenes.Node(b, "Body", typeof(UISprite), typeof(UISpriteAnimator));
			Animations(body.GetComponent<UISpriteAnimator>(), animations);
			// The atlas holds a sprite for each frame (the code measures the body by it).
			UIAtlas atlas = Scenes.Node(parent.parent, "Atlas", typeof(UIAtlas)).GetComponent<UIAtlas>();
			foreach (string name in animations) atlas.spriteList.Add(new UIAtlas.Sprite { name = name, inner = new Rect(0f, 0f, 64f, 64f) });
			body.GetComponent<UISprite>().atlas = atlas;
			return body.transform;
		}

		// The named animations, a frame each; the standing and running ones loop.
		public static void Animations(UISpriteAnimator animator, params string[] names)
		{
			animator.animations = new UISpriteAnimator.Animation[names.Length];
			for (int i = 0; i < names.Length; i++)
				animator.animations[i] = new UISpriteAnimator.Animation { name = names[i], loop = names[i] == "idle" || names[i] == "run" || names[i] == "ride", frames = new UISpriteAnimator.AnimationFrame[] { new UISpriteAnimator.AnimationFrame { spriteName = names[i] } } };
		}

		static GameObject Scenario(Transform prefabs)
		{
			GameObject go = Scenes.Node(prefabs, "scenario", typeof(ScenarioController));
			GameObject atlas = Scenes.Node(prefabs, "ScenarioAtlas", typeof(UIAtlas));
			UIAtlas a = atlas.GetComponent<UIAtlas>();
			a.texture = new Texture2D(64, 64);
			a.spriteList.Add(new UIAtlas.Sprite { name = "ground", inner = new Rect(0f, 0f, 64f, 64f) });
			ScenarioLayer layer = Scenes.Node(go.transform, "ScenarioLayer", typeof(ScenarioLayer)).GetComponent<ScenarioLayer>();
			layer.atlas = atlas;
			layer.elements = new ScenarioLayer.ScenarioElement[] { new ScenarioLayer.ScenarioElement { spriteName = "ground" } };
			return go;
		}

		// A motion of one empty step: its start and its end each send an event (or none).
		public static HOTMotionSeq Motion(string onStart, string onComplete)
		{
			return new HOTMotionSeq { isSequence = true, loops = 1, tweens = new HOTMotionTween[] { new HOTMotionTween { onStart = onStart, onComplete = onComplete, duration = 0.2f } } };
		}

		public static HOTMotionSeqPattern Pattern(string id, string onStart, string onComplete)
		{
			return new HOTMotionSeqPattern { id = id, motion = Motion(onStart, onComplete) };
		}

		// Unity never leaves a serialized array, string or [Serializable] field null on a scene or prefab object:
		// each component under root gets those defaults where it has none.
		public static void Defaults(GameObject root)
		{
			foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true))
				Fill(mb, 0);
		}

		static void Fill(object o, int depth)
		{
			for (Type type = o.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
				foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.GetValue(o) != null) continue;
					Type t = f.FieldType;
					if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
					else if (t == typeof(string)) f.SetValue(o, string.Empty);
					else if (depth < 7 && t.IsClass && !t.IsAbstract && (t.IsDefined(typeof(SerializableAttribute), false) || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
					{
						object value = Activator.CreateInstance(t);
						f.SetValue(o, value);
						Fill(value, depth + 1);
					}
				}
		}

		// An effect: its controller and one particle system that plays once, briefly.
		internal static GameObject Particle(Transform parent, string name, params Type[] components)
		{
			GameObject go = Scenes.Node(parent, name, typeof(ParticleSystem), typeof(ParticleController));
			go.GetComponent<ParticleSystem>().loop = false;
			go.GetComponent<ParticleSystem>().duration = 0.5f;
			foreach (Type t in components) go.AddComponent(t);
			return go;
		}
	}
}
