// Stand-in for UnityEngine's asset types (Unity engine): TextAsset, Texture, Texture2D, Sprite,
// AudioClip, Material, Shader, Font and their small enums and structs. Art is a blank placeholder.

namespace UnityEngine
{
	using System;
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
			// Only a PNG header is read: JPG data, which Unity's LoadImage decodes, returns false
			// here, and no pixels are loaded for either kind.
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
		Rect rectValue;

		internal Sprite(string name, Texture2D texture)
		{
			engineName = name;
			rectValue = new Rect(0f, 0f, texture.width, texture.height);
		}

		public Bounds bounds
		{
			get { return new Bounds(Vector3.zero, new Vector3(rectValue.width / 100f, rectValue.height / 100f, 0f)); }
		}
	}

	public sealed class AudioClip : Object
	{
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
			// Never null here, unlike Unity, which returns null for a shader name it cannot find.
			return new Shader(name);
		}
	}

	public class Material : Object
	{
		[SerializeField]
		Texture mainTextureValue;

		public Material()
		{
		}

		public Texture mainTexture
		{
			get { return mainTextureValue; }
			set { mainTextureValue = value; }
		}

		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = Vector2.one;
		public int renderQueue { get; set; } = 2000;

		/// <summary>
		/// Both setters drop the value, while Unity stores it on the material for its shader.
		/// </summary>
		public void SetFloat(string propertyName, float value) { }
		public void SetMatrix(string propertyName, Matrix4x4 value) { }
	}

	public sealed class Font : Object
	{
		public Material material { get; set; }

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
			// Always true, whereas Unity returns false for a character not yet in a dynamic font's
			// texture; RequestCharactersInTexture below does nothing here.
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
