/*
 * Reads the pixel size from PNG or JPEG header bytes and creates a clamped Texture2D of that size.
 * ImageTexture holds the texture and size, and CreateMaterial and Destroy work on that texture.
 */
using UnityEngine;

/// <summary>
/// 画像ファイル (PNG / JPEG) のバイト列からテクスチャを作る
/// </summary>
public static class TextureLoader
{
	public class ImageTexture
	{
		protected Texture2D _texture;
		protected int _width;
		protected int _height;

		public bool IsLoaded
		{
			get { return _texture != null; }
		}

		public int ImageWidth
		{
			get { return _width; }
		}

		public int ImageHeight
		{
			get { return _height; }
		}

		// テクスチャのうち画像が入っている部分
		public Rect UVRect
		{
			get { return new Rect(0f, 0f, 1f, 1f); }
		}

		/// <summary>
		/// 画像の大きさを読み取ってテクスチャを作る。PNG / JPEG でなければ false
		/// </summary>
		public bool LoadFromBytes(byte[] bytes)
		{
			if (!ReadPngSize(bytes) && !ReadJpegSize(bytes)) {
				return false;
			}
			_texture = new Texture2D(_width, _height);
			_texture.wrapMode = TextureWrapMode.Clamp;
			return true;
		}

		// 読み込みは LoadFromBytes で終わっているので、読み込み済みなら成功
		public bool Update()
		{
			return IsLoaded;
		}

		public Material CreateMaterial(bool colored)
		{
			Material material = new Material();
			material.name = colored ? "ImageTexture (Colored)" : "ImageTexture";
			material.mainTexture = _texture;
			return material;
		}

		public void Destroy()
		{
			if (_texture != null) {
				Object.Destroy(_texture);
				_texture = null;
			}
		}

		protected bool ReadPngSize(byte[] b)
		{
			if (b == null || b.Length < 24 || b[0] != 0x89 || b[1] != 'P' || b[2] != 'N' || b[3] != 'G') {
				return false;
			}
			// PNG width and height are big-endian 32-bit values in the IHDR chunk at bytes 16–23,
			// hence the 24-byte minimum; e.g. 00 00 01 00 reads as 256.
			_width = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
			_height = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
			return _width > 0 && _height > 0;
		}

		// SOFn マーカーから大きさを読む
		protected bool ReadJpegSize(byte[] b)
		{
			if (b == null || b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8) {
				return false;
			}
			int i = 2;
			while (i + 9 < b.Length) {
				if (b[i] != 0xFF) {
					return false;
				}
				int marker = b[i + 1];
				// Each JPEG segment is 0xFF, a marker byte and a big-endian length that counts its
				// own two bytes, so the next segment starts 2 + length bytes later.
				int length = (b[i + 2] << 8) | b[i + 3];
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) {
					// In a SOFn segment the length is followed by one precision byte, then height
					// and width as big-endian 16-bit values at i+5 and i+7; the loop bound keeps
					// i+8 inside the array.
					_height = (b[i + 5] << 8) | b[i + 6];
					_width = (b[i + 7] << 8) | b[i + 8];
					return _width > 0 && _height > 0;
				}
				i += 2 + length;
			}
			return false;
		}
	}
}
