/*
 * Keeps a persistent pool of particle effect instances keyed by effect id. SetupPrefabs tears down
 * any existing pool, then for each id in EffectPrefab takes the definition GetDef chooses and
 * creates a holder child plus that many hidden instances. ShowEffect hands out instances
 * round-robin, while ReturnEffect and SoftReturnEffect put an instance back under its holder.
 * Effects, EffectHolder and currentEffect are filled together with the same keys.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class EffectDefinition
{
	public GameObject prefab = null;
	public int count = 0;
	/// <summary>
	/// GetDef picks the entry with the highest detailLevel. On a tie the first entry wins, and
	/// entries below 0 are never picked.
	/// </summary>
	public int detailLevel = 0;
}

public class EffectsController : MonoBehaviour 
{
    [System.Serializable]
	public class ListWrapEffect : ListWrap<EffectDefinition> { }

	[System.Serializable]
	public class DictionaryListEffect : SerializableStringDictionary<ListWrapEffect> { }

	public DictionaryListEffect EffectPrefab = new DictionaryListEffect();
	public Dictionary<string, List<ParticleSystem>> Effects = new Dictionary<string, List<ParticleSystem>>();
	public Dictionary<string, Transform> EffectHolder = new Dictionary<string, Transform>();
	/// <summary>
	/// Next pool index to hand out for each id.
	/// </summary>
	private Dictionary<string, int> currentEffect = new Dictionary<string, int>();

	void OnEnable()
	{
		// The pool must survive scene loads; on leaving GAME, every instance is stopped, hidden and
		// put back under its holder instead of destroyed.
		DontDestroyOnLoad(gameObject);
		EventController.SceneChanged += HandleSceneChanged;
		// Each enable rebuilds the pool from scratch, since SetupPrefabs first destroys the old
		// one.
		SetupPrefabs();
	}

	void OnDisable()
	{
		EventController.SceneChanged -= HandleSceneChanged;
	}

	void HandleSceneChanged (GameScenes new_scene, GameScenes old_scene)
	{
		if (new_scene != GameScenes.GAME)
		{
			List<string> keys = new List<string>(Effects.Keys);
			for (int i = 0; i < keys.Count; i++)
			{
				for (int j = 0; j < Effects[keys[i]].Count; j++)
				{
					Effects[keys[i]][j].transform.SetParent(EffectHolder[keys[i]], false);
					Effects[keys[i]][j].Stop();
					Effects[keys[i]][j].gameObject.SetActive(false);
				}
			}
		}
	}
	void HandleDetailLevelChanged (int new_detail, int old_detail)
	{
		SetupPrefabs();
	}

	void SetupPrefabs()
	{
		// Teardown walks a copy of the keys because entries are removed inside the loop. Unity
		// defers Destroy until the end of the frame.
		List<string> keys = new List<string>(Effects.Keys);
		for (int i = keys.Count - 1; i >= 0; i--)
		{
			for (int j = Effects[keys[i]].Count - 1; j >= 0; j--)
			{
				if (Effects[keys[i]][j] != null)
					Destroy(Effects[keys[i]][j].gameObject);
			}
			Effects[keys[i]].Clear();
			Effects.Remove(keys[i]);

			if (EffectHolder[keys[i]] != null)
				Destroy(EffectHolder[keys[i]].gameObject);
			EffectHolder.Remove(keys[i]);

			currentEffect.Remove(keys[i]);
		}
		Effects.Clear();
		EffectHolder.Clear();
		currentEffect.Clear();
		

		GameObject obj = null;
		GameObject tempHolder = null;
		List<string> prefabKeys = new List<string>(EffectPrefab.Keys);

		EffectDefinition def = null;
		for(int c=0; c<prefabKeys.Count; c++)
		{
			def = GetDef(prefabKeys[c]);
			if (def != null)
			{
				tempHolder = new GameObject(prefabKeys[c]+"_Holder");
				tempHolder.transform.parent = transform;
				tempHolder.transform.localPosition = Vector3.zero;
				EffectHolder.Add(prefabKeys[c], tempHolder.transform);

				Effects.Add(prefabKeys[c], new List<ParticleSystem>());
				currentEffect.Add(prefabKeys[c], 0);

				for (int i = 0; i < def.count; i++)
				{
					// def.count sets the pool size; a count of 0 leaves an empty list, and
					// ShowEffect then shows nothing.
					obj = GameObject.Instantiate(def.prefab);
					obj.transform.name = prefabKeys[c]+"_"+i.ToString();
					obj.transform.SetParent(EffectHolder[prefabKeys[c]], false);
					obj.transform.localPosition = Vector3.zero;
					obj.SetActive(false);
					
					Effects[prefabKeys[c]].Add(obj.GetComponent<ParticleSystem>());
				}
			}
		}
	}

	EffectDefinition GetDef(string id)
	{
		// bestLevel starts at -1, so an empty list, or one whose levels are all negative, returns
		// null. Example: levels 0, 2, 2 select index 1.
		int index = -1;
		int bestLevel = -1;
		if (EffectPrefab.ContainsKey(id))
		{
			for (int i = 0; i < EffectPrefab[id].Count; i++)
			{
				if (EffectPrefab[id][i].detailLevel > bestLevel)
				{
					bestLevel = EffectPrefab[id][i].detailLevel;
					index = i;
				}
			}
			if (index != -1)
				return EffectPrefab[id][index];
		}
		return null;
	}

	public ParticleSystem ShowEffect(string effect, Vector3 position, Transform parent = null, bool force_world = false)
	{
		EffectDefinition def = GetDef(effect);
		if (def != null && Effects[effect].Count > 0)
		{
			ParticleSystem part = Effects[effect][currentEffect[effect]];
			currentEffect[effect]++;
			// Wraps the cursor: with 3 instances, handing out index 2 resets it to 0, so the
			// oldest instance is reused next.
			if (currentEffect[effect] >= Effects[effect].Count)
				currentEffect[effect] = 0;

			// An instance still in use is stopped and hidden first so that Play restarts it. With
			// no new parent, it is also moved back under its holder.
			if (part.gameObject.activeInHierarchy)
			{
				if (parent == null)
					part.transform.SetParent(EffectHolder[effect], false);
				part.Stop();
				part.gameObject.SetActive(false);
			}

			// With a parent, position is local unless force_world is set. Without one, position is
			// set in world space under whatever parent the instance already has.
			if (parent != null)
			{
				part.transform.SetParent(parent, false);
				if (force_world)
					part.transform.position = position;
				else
					part.transform.localPosition = position;
			}
			else
			{
				part.transform.position = position;
			}
			part.gameObject.SetActive(true);
			part.Play();

			return part;
		}
		return null;
	}

	public void ReturnEffect(ParticleSystem effect)
	{
		if (effect == null)
			return;

		//slow way to do it, but small number of effects
		List<string> keys = new List<string>(Effects.Keys);
		for (int i = 0; i < keys.Count; i++)
		{
			if (Effects[keys[i]].Contains(effect))
			{
				effect.transform.SetParent(EffectHolder[keys[i]], false);
				effect.Stop();
				effect.gameObject.SetActive(false);
				return;
			}
		}
		DebugTool.LogError("Can't figure where this effect came from", effect.gameObject);
	}

	public void SoftReturnEffect(ParticleSystem effect)
	{
		if (effect == null)
			return;

		//slow way to do it, but small number of effects
		List<string> keys = new List<string>(Effects.Keys);
		for (int i = 0; i < keys.Count; i++)
		{
			if (Effects[keys[i]].Contains(effect))
			{
				effect.transform.SetParent(EffectHolder[keys[i]], false);
				effect.Stop();
				return;
			}
		}
		DebugTool.LogError("Can't figure where this effect came from", effect.gameObject);
	}
}
