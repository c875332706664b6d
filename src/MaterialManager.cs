/*
 * Caches materials loaded through ResourceSystem by name, setting each new one's render queue to
 * 2001 plus an offset and recording a LOD level for it. Reverse lookups from a material match when
 * its name contains a cached material's name.
 */
using UnityEngine;
using System.Collections.Generic;

public class MaterialManager : MonoBehaviour 
{
    public static MaterialManager instance = null;
    Dictionary<string, Material> materials = new Dictionary<string, Material>();
    Dictionary<Material, float> materialLods = new Dictionary<Material, float>();
	public Light sceneLight;
	
	void Awake()
    {
		// A second instance only logs; the static instance keeps pointing at the first.
		if(instance!=null){
			GADebug.Error("Multiple instances of MaterialManager!");
			return;
		}
		
		instance = this;
	}

	public Material GetMaterial(string materialName)
	{
		// LOD -1 truncates to offset -1, giving render queue 2000.
		return GetMaterial(materialName, -1.0f);
	}

    public Material GetMaterial(string materialName, float lodLevel)
    {
		// The offset is the truncated LOD, e.g. 2.7 gives 2 and render queue 2003.
		return GetMaterial(materialName, lodLevel, (int)lodLevel);
    }

	public Material GetMaterial(string materialName, float lodLevel, int renderQueue)
	{
		// A cached name returns the existing material; the lodLevel and renderQueue passed now are
		// ignored.
		if (materials.ContainsKey(materialName))
        {
			return materials[materialName];
		}

		Material mat = ResourceSystem.Load(materialName) as Material;
		materials[materialName] = mat;
        materials[materialName].renderQueue = 2001 + renderQueue;
        materialLods[mat] = lodLevel;

		return materials[materialName];
	}

    public int GetMaterialRenderQueue(Material mat)
    {
        foreach (string key in materials.Keys)
        {
            if (mat.name.Contains(materials[key].name))
            {
                // Undoes the 2001 offset for whichever matching entry the enumeration reaches
                // first; no match returns 0, the same as offset 0.
                return materials[key].renderQueue - 2001;
            }
        }

        return 0;
    }

    public float GetMaterialLodLevel(Material mat)
    {
        foreach (Material current_mat in materialLods.Keys)
        {
            if (mat.name.Contains(current_mat.name))
            {
                return materialLods[current_mat];
            }
        }

        return 0.0f;
    }

}
