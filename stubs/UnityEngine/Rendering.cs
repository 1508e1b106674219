// Stand-in for the Unity engine (UnityEngine.Renderer, MeshRenderer, SpriteRenderer, LineRenderer, MeshFilter, Material, MaterialPropertyBlock, Mesh, Texture, Texture2D, RenderTexture, Sprite, Light): state kept, nothing drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material m_Material;
		bool m_Instanced;

		public bool enabled { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public Material sharedMaterial { get { return m_Material; } set { m_Material = value; m_Instanced = false; } }

		// Like Unity, the first read gives this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				if (!m_Instanced && m_Material != null) { m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" }; m_Instanced = true; }
				return m_Material;
			}
			set { m_Material = value; m_Instanced = true; }
		}

		MaterialPropertyBlock m_Block;
		public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.colors.Clear(); if (m_Block != null) foreach (var p in m_Block.colors) dest.colors[p.Key] = p.Value; }
		public void SetPropertyBlock(MaterialPropertyBlock properties) { m_Block = new MaterialPropertyBlock(); if (properties != null) foreach (var p in properties.colors) m_Block.colors[p.Key] = p.Value; }
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public Sprite sprite { get; set; }
	}

	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[2];

		public void SetVertexCount(int count) { Array.Resize(ref m_Positions, count); }
		public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;
		bool m_Instanced;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_Instanced = false; } }

		// Like Unity, the first read gives this filter its own copy of the shared mesh.
		public Mesh mesh
		{
			get
			{
				if (!m_Instanced) { m_Mesh = m_Mesh == null ? new Mesh() : (Mesh)Object.Instantiate(m_Mesh); m_Instanced = true; }
				return m_Mesh;
			}
			set { m_Mesh = value; m_Instanced = true; }
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Material(Material source)
		{
			name = source.name;
			mainTextureOffset = source.mainTextureOffset;
			foreach (var p in source.colors) colors[p.Key] = p.Value;
		}
		Material() { }

		public Vector2 mainTextureOffset { get; set; }

		public Color GetColor(string name) { Color c; return colors.TryGetValue(name, out c) ? c : new Color(1f, 1f, 1f, 1f); }
		public void SetColor(string name, Color value) { colors[name] = value; }
	}

	public sealed class MaterialPropertyBlock
	{
		internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public void SetColor(string name, Color value) { colors[name] = value; }
		public Color GetColor(string name) { Color c; return colors.TryGetValue(name, out c) ? c : default(Color); }
	}

	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];

		public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
		public int vertexCount { get { return m_Vertices.Length; } }
		public int[] triangles { get; set; } = new int[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];

		public void RecalculateNormals()
		{
			var n = new Vector3[m_Vertices.Length];
			for (int i = 0; i < n.Length; i++) n[i] = new Vector3(0f, 1f, 0f);
			normals = n;
		}

		public void RecalculateBounds() { }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

		// Pixels are not kept: the image is blank in the texture's size.
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
		public byte[] EncodeToPNG() { return BlankImage.Png(width, height); }
		public byte[] EncodeToJPG(int quality) { return BlankImage.Jpg(width, height); }
		public byte[] EncodeToJPG() { return EncodeToJPG(75); }
	}

	public class RenderTexture : Texture
	{
		RenderTexture() { }
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }

		public static RenderTexture active { get; set; }
		public void DiscardContents() { }
	}

	public sealed class Sprite : Object { }

	public sealed class Light : Behaviour
	{
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public float intensity { get; set; } = 1f;
	}

	// Blank images of a given size: PNG (black, RGB) and baseline JPEG (grey, one channel).
	static class BlankImage
	{
		public static byte[] Png(int w, int h)
		{
			var raw = new MemoryStream();
			using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
			{
				var row = new byte[1 + 3 * w];
				for (int y = 0; y < h; y++) z.Write(row, 0, row.Length);
			}
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			var ihdr = new byte[13];
			Big(ihdr, 0, w); Big(ihdr, 4, h);
			ihdr[8] = 8; ihdr[9] = 2;
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Big(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

		static void Chunk(Stream s, string type, byte[] data)
		{
			var head = new byte[8];
			Big(head, 0, data.Length);
			for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + data.Length; i++)
			{
				crc ^= i < 8 ? head[i] : data[i - 8];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			var c = new byte[4];
			Big(c, 0, (int)~crc);
			s.Write(c, 0, 4);
		}

		// Every 8x8 block is mid grey: DC difference 0 and end of block, one bit each with one-code Huffman tables.
		public static byte[] Jpg(int w, int h)
		{
			var s = new MemoryStream();
			s.Write(new byte[] { 0xFF, 0xD8 }, 0, 2);
			var dqt = new byte[69]; dqt[0] = 0xFF; dqt[1] = 0xDB; dqt[3] = 67;
			for (int i = 5; i < 69; i++) dqt[i] = 1;
			s.Write(dqt, 0, dqt.Length);
			s.Write(new byte[] { 0xFF, 0xC0, 0, 11, 8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 1, 1, 0x11, 0 }, 0, 13);
			foreach (byte cls in new byte[] { 0x00, 0x10 })
			{
				var dht = new byte[22]; dht[0] = 0xFF; dht[1] = 0xC4; dht[3] = 20; dht[4] = cls; dht[5] = 1;
				s.Write(dht, 0, dht.Length);
			}
			s.Write(new byte[] { 0xFF, 0xDA, 0, 8, 1, 1, 0x00, 0, 63, 0 }, 0, 10);
			long bits = 2L * ((w + 7) / 8) * ((h + 7) / 8);
			var data = new byte[(bits + 7) / 8];
			if (bits % 8 != 0) data[data.Length - 1] = (byte)(0xFF >> (int)(bits % 8));
			s.Write(data, 0, data.Length);
			s.Write(new byte[] { 0xFF, 0xD9 }, 0, 2);
			return s.ToArray();
		}
	}
}
