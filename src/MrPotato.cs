/*
 * Colours named UI parts: each PotatoPart wraps a GameObject and tints every UIWidget beneath it,
 * either with a given colour or by index into its validColors list. FixedConfig presets hold a
 * colour per part name. SetAs applies a preset by name or, for "random", picks a random valid
 * index per part. Part names are the keys that tie presets, parts and AddPart together.
 */
using UnityEngine;
using System.Collections.Generic;

public class MrPotato : MonoBehaviour
{
    [System.Serializable]
    public class ColorByIndex
    {
        public string name = null;
        public int index = -1;

        public ColorByIndex(string _name, int _index)
        {
            name = _name;
            index = _index;
        }
    };

    [System.Serializable]
    public class PotatoPart
    {
        public string name = null;
        public GameObject part = null;
        public List<Color> validColors = new List<Color>();

        public PotatoPart(string _name, GameObject _object)
        {
            name = _name;
            part = _object;
            // Every new part starts with white at index 0, so a random pick always has at least
            // one colour.
            validColors.Add(Color.white);
        }

        public void SetColor(Color c)
        {
            if (part != null)
            {
                // By Unity's default this includes the part itself but skips inactive children, so
                // hidden widgets keep their old colour.
                UIWidget[] components = part.GetComponentsInChildren<UIWidget>();
                foreach (UIWidget comp in components)
                {
                    comp.color = c;
                }
            }
        }

        public void SetColor(int index)
        {
            // An index at or past the end of validColors is ignored and leaves the current colour.
            if (index < validColors.Count)
            {
                SetColor(validColors[index]);
            }
        }
    };

    [System.Serializable]
    public class ColorConfig
    {
        public string name = null;
        public Color color = Color.white;

        public ColorConfig(string _name, Color _color)
        {
            name = _name;
            color = _color;
        }
    };

    [System.Serializable]
    public class FixedConfig
    {
        public string name = null;
        public List<ColorConfig> colors = new List<ColorConfig>();

        /// <summary>
        /// Rebuilds colors in potatoParts order, keeping the first stored entry per part name,
        /// adding white for new parts and dropping names no longer present. Example: [hat red, nose
        /// blue] with parts [nose, ear] becomes [nose blue, ear white].
        /// </summary>
        public void Reshape(List<PotatoPart> potatoParts)
        {
            // store color list to modify
            List<ColorConfig> oldColors = new List<ColorConfig>(colors);
            // clear old
            colors.Clear();
            // use new one
            foreach (PotatoPart part in potatoParts)
            {
                bool found = false;
                for(int i=0, colIt=oldColors.Count; i < colIt && !found; i++)
                {
                    if (oldColors[i].name == part.name)
                    {
                        found = true;
                        colors.Add(oldColors[i]);
                        break;
                    }
                }
                if (!found)
                {
                    // add a default white color
                    colors.Add( new MrPotato.ColorConfig(part.name, Color.white));
                }
            }
        }
        /// <summary>
        /// Copies each ColorConfig into a new object, so editing the clone's list or entries leaves
        /// this preset unchanged.
        /// </summary>
        public FixedConfig GetClone()
        {
            FixedConfig conf = new FixedConfig();
            conf.name = this.name;
            conf.colors = new List<ColorConfig>();
            foreach (ColorConfig c in colors)
            {
                conf.colors.Add(new ColorConfig(c.name, c.color));
            }
            return conf;
        }
    };

    // EXPOSED ATTRIBUTES
    public List<PotatoPart> potatoParts = new List<PotatoPart>();
    public List<FixedConfig> configs = new List<FixedConfig>();

    public void SetAs(string _name)
    {
        // "random" is reserved: SetAs never applies a preset with that name, though HasConfig
        // still reports it.
        if (_name != "random")
        {
            // Only the first preset with a matching name is used, and an unknown name changes
            // nothing.
            foreach (FixedConfig config in configs)
            {
                if (config.name == _name)
                {
                    SetConfig(config.colors);
                    break;
                }
            }
        }
        else
        {
            SetRandom();
        }
    }

    public void SetRandom()
    {
        List<ColorByIndex> colorConfig = new List<ColorByIndex>();
        foreach (PotatoPart part in potatoParts)
        {
            // Random.Range with ints excludes the upper bound, so with two valid colours the pick
            // is 0 or 1.
            colorConfig.Add(new ColorByIndex(part.name, Random.Range(0, part.validColors.Count)));
        }
        SetConfig(colorConfig);
    }

    public void SetConfig(List<ColorByIndex> colors)
    {
        // Each entry tints every part with the same name, and a later entry for a name overrides
        // an earlier one. Entries that name no part are skipped.
        for (int i = 0, tam = colors.Count; i < tam; i++)
        {
            for (int o = potatoParts.Count, iObj = 0; iObj < o; iObj++)
            {
                if (potatoParts[iObj].name == colors[i].name)
                {
                    potatoParts[iObj].SetColor(colors[i].index);
                }
            }
        }
    }

    public void SetConfig(List<ColorConfig> colors)
    {
        for (int i = 0, tam = colors.Count; i < tam; i++)
        {
            for (int o = potatoParts.Count, iObj = 0; iObj < o; iObj++)
            {
                if (potatoParts[iObj].name == colors[i].name)
                {
                    potatoParts[iObj].SetColor(colors[i].color);
                }
            }
        }
    }

	public void AddPart(GameObject _part)
    {
        // The GameObject's name becomes the part name that presets and SetConfig match on.
        PotatoPart part = new PotatoPart(_part.name, _part);
        potatoParts.Add(part);
    }

    public bool HasConfig(string configName)
    {
        foreach (FixedConfig config in configs)
        {
            if (config.name == configName)
            {
                return true;
            }
        }
        return false;
    }
}
