// Stand-in for UnityEngine's asset types (Unity engine): TextAsset, Texture, Texture2D, Sprite,
// AudioClip, Material, Shader, Font and their small enums and structs. Art is a blank placeholder.

namespace UnityEngine
{
	using System;
	using System.Collections.Generic;
	using System.Text;

	public class TextAsset : Object
	{
		internal byte[] data = new byte[0];
		internal string textValue;

		public TextAsset()
		{
		}

		internal TextAsset(string name, byte[] bytes)
		{
			engineName = name;
			data = bytes ?? new byte[0];
		}

		public string text
		{
			get
			{
				if (textValue == null)
				{
					int start = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
					textValue = Encoding.UTF8.GetString(data, start, data.Length - start);
				}
				return textValue;
			}
		}

		public byte[] bytes
		{
			get { return data; }
		}

		public override string ToString()
		{
			return text;
		}
	}

	public class Texture : Object
	{
		[SerializeField]
		int widthValue = 64;
		[SerializeField]
		int heightValue = 64;

		public virtual int width
		{
			get { return widthValue; }
			set { widthValue = value; }
		}

		public virtual int height
		{
			get { return heightValue; }
			set { heightValue = value; }
		}

		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		/// <summary>A valid 1x1 transparent PNG: what a blank image encodes to.</summary>
		internal static readonly byte[] BlankPng =
		{
			0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52,
			0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x01, 0x08, 0x06, 0x00, 0x00, 0x00, 0x1F, 0x15, 0xC4,
			0x89, 0x00, 0x00, 0x00, 0x0B, 0x49, 0x44, 0x41, 0x54, 0x78, 0x9C, 0x63, 0x60, 0x00, 0x02, 0x00,
			0x00, 0x05, 0x00, 0x01, 0x7A, 0x5E, 0xAB, 0x3F, 0x00, 0x00, 0x00, 0x00, 0x49, 0x45, 0x4E, 0x44,
			0xAE, 0x42, 0x60, 0x82
		};

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			format = TextureFormat.RGBA32;
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			this.format = format;
		}

		public TextureFormat format { get; private set; }

		/// <summary>Reads a PNG's size from its header; other data leaves a blank texture.</summary>
		public bool LoadImage(byte[] data)
		{
			int w;
			int h;
			if (!Resources.PngSize(data, out w, out h))
				return false;
			width = w;
			height = h;
			return true;
		}
	}

	public sealed class Sprite : Object
	{
		[SerializeField]
		Texture2D textureValue;
		[SerializeField]
		Rect rectValue;

		internal Sprite(string name, Texture2D texture)
		{
			engineName = name;
			textureValue = texture;
			rectValue = new Rect(0f, 0f, texture.width, texture.height);
		}

		public Texture2D texture
		{
			get { return textureValue; }
		}

		public Rect rect
		{
			get { return rectValue; }
		}

		public Bounds bounds
		{
			get { return new Bounds(Vector3.zero, new Vector3(rectValue.width / 100f, rectValue.height / 100f, 0f)); }
		}

		public Vector2 pivot
		{
			get { return new Vector2(rectValue.width / 2f, rectValue.height / 2f); }
		}
	}

	public sealed class AudioClip : Object
	{
		public float length
		{
			get { return 1f; }
		}

		public int samples
		{
			get { return 44100; }
		}
	}

	public class Shader : Object
	{
		public Shader()
		{
		}

		internal Shader(string name)
		{
			engineName = name;
		}

		/// <summary>A placeholder shader carrying the name asked for.</summary>
		public static Shader Find(string name)
		{
			return new Shader(name);
		}
	}

	public class Material : Object
	{
		[SerializeField]
		Shader shaderValue;
		[SerializeField]
		Color colorValue = Color.white;
		[SerializeField]
		Texture mainTextureValue;
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Matrix4x4> matrices = new Dictionary<string, Matrix4x4>();

		public Material()
		{
		}

		public Material(Shader shader)
		{
			shaderValue = shader;
		}

		public Material(Material source)
		{
			shaderValue = source.shaderValue;
			colorValue = source.colorValue;
			mainTextureValue = source.mainTextureValue;
			engineName = source.engineName;
		}

		public Shader shader
		{
			get { return shaderValue; }
			set { shaderValue = value; }
		}

		public Color color
		{
			get { return colorValue; }
			set { colorValue = value; }
		}

		public Texture mainTexture
		{
			get { return mainTextureValue; }
			set { mainTextureValue = value; }
		}

		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = Vector2.one;
		public int renderQueue { get; set; } = 2000;

		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
		public float GetFloat(string propertyName) { float v; return floats.TryGetValue(propertyName, out v) ? v : 0f; }
		public void SetInt(string propertyName, int value) { floats[propertyName] = value; }
		public int GetInt(string propertyName) { return (int)GetFloat(propertyName); }
		public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
		public void SetMatrix(string propertyName, Matrix4x4 value) { matrices[propertyName] = value; }
	}

	public sealed class Font : Object
	{
		public int fontSize
		{
			get { return 16; }
		}

		public Material material { get; set; }

		public bool dynamic
		{
			get { return true; }
		}

		/// <summary>Every character is a plain box of about half the size in width.</summary>
		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
		{
			info = new CharacterInfo();
			int s = size <= 0 ? 16 : size;
			info.index = ch;
			info.size = s;
			info.style = style;
			info.advance = ch == ' ' ? s / 3 : Math.Max(1, s / 2);
			info.glyphWidth = info.advance;
			return true;
		}

		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
		{
			return GetCharacterInfo(ch, out info, size, FontStyle.Normal);
		}

		public bool GetCharacterInfo(char ch, out CharacterInfo info)
		{
			return GetCharacterInfo(ch, out info, 0, FontStyle.Normal);
		}

		public void RequestCharactersInTexture(string characters, int size, FontStyle style)
		{
		}

		public void RequestCharactersInTexture(string characters, int size)
		{
		}

		public void RequestCharactersInTexture(string characters)
		{
		}
	}

	public struct CharacterInfo
	{
		public int index;
		public int size;
		public FontStyle style;
		public int advance { get; set; }
		public int glyphWidth { get; set; }
		public int minX { get { return 0; } }
		public int maxX { get { return glyphWidth; } }
		public int minY { get { return 0; } }
		public int maxY { get { return size; } }
	}

	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldAndItalic = 3
	}

	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}
}
