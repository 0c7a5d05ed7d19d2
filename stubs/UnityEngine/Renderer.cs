// Stand-in for the game engine's renderers, materials and text style (UnityEngine); written for
// this project. Nothing is drawn: a renderer keeps its enabled state and its materials' properties.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Draws its object with its materials; each renderer takes its own copies on first use.
    /// </summary>
    public class Renderer : Component
    {
        private Material[] sharedMaterials = new Material[0];
        private bool hasOwnCopies;

        public bool enabled = true;

        public Material material
        {
            get
            {
                TakeOwnCopies();
                return sharedMaterials.FirstOrDefault();
            }
            set
            {
                if (sharedMaterials.Length == 0)
                {
                    sharedMaterials = new Material[1];
                }

                sharedMaterials[0] = value;
            }
        }

        public Material[] materials
        {
            get
            {
                TakeOwnCopies();
                return (Material[])sharedMaterials.Clone();
            }
            set
            {
                sharedMaterials = (Material[])value.Clone();
                hasOwnCopies = false;
            }
        }

        internal override void OnCopied()
        {
            sharedMaterials = (Material[])sharedMaterials.Clone();
            hasOwnCopies = false;
        }

        private void TakeOwnCopies()
        {
            if (!hasOwnCopies)
            {
                hasOwnCopies = true;
                sharedMaterials = sharedMaterials.Select(x => x == null ? null : new Material(x)).ToArray();
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    /// <summary>
    /// A bag of named shader properties: a property is there when the scene or the code set it.
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<string, object> properties;

        /// <summary>
        /// A material whose shader has no properties yet; the host gives it the ones it needs.
        /// </summary>
        public Material(string name)
        {
            this.name = name;
            properties = new Dictionary<string, object>();
        }

        public Material(Material source)
        {
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }

        /// <summary>
        /// Every property with its value, for a host that shows them.
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> Properties
        {
            get { return properties; }
        }

        public bool HasProperty(string propertyName)
        {
            return properties.ContainsKey(propertyName);
        }

        public float GetFloat(string propertyName)
        {
            return Get<float>(propertyName);
        }

        public void SetFloat(string propertyName, float value)
        {
            properties[propertyName] = value;
        }

        public Color GetColor(string propertyName)
        {
            return Get<Color>(propertyName);
        }

        public void SetColor(string propertyName, Color value)
        {
            properties[propertyName] = value;
        }

        public Vector4 GetVector(string propertyName)
        {
            return Get<Vector4>(propertyName);
        }

        public void SetVector(string propertyName, Vector4 value)
        {
            properties[propertyName] = value;
        }

        public Texture GetTexture(string propertyName)
        {
            return Get<Texture>(propertyName);
        }

        public void SetTexture(string propertyName, Texture value)
        {
            properties[propertyName] = value;
        }

        private T Get<T>(string propertyName)
        {
            object value;
            return properties.TryGetValue(propertyName, out value) && value is T ? (T)value : default(T);
        }
    }

    public class Font : Object
    {
    }

    public enum TextAnchor
    {
        MiddleCenter
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public Font font;
        public float fixedWidth;
        public TextAnchor alignment;
        public GUIStyleState normal = new GUIStyleState();
    }
}
