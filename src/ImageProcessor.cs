/*
 * Pixel-level texture filters that read a Texture2D's colours, rewrite them in a plain array and
 * write them into a new texture. GrayScale copies each pixel's green channel into red, green and
 * blue. Posterize quantizes and brightens colours, cuts the image to a disc around its centre and
 * can pass the result to ResizeTexture. ResizeTexture samples the source at each destination pixel
 * by nearest, bilinear or box-average filtering. Each call builds a new texture, except that
 * Posterize returns the source itself for unlisted formats.
 */
using UnityEngine;
using System.Collections.Generic;

using Texture = UnityEngine.Texture2D;
using Color   = UnityEngine.Color;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Vector4 = UnityEngine.Vector4;

using Image = UnityEngine.UI.Image;

using Matrix = System.Collections.Generic.List<System.Collections.Generic.List<float> >;

public class ImageProcessor
{
	public enum ImageFilterMode: int
	{
		Nearest = 0,
		Biliner = 1,
		Average = 2,
	}

	public ImageProcessor() {

	}

	public static Texture GrayScale(Texture source) {
		if (null == source) {
			return null;
		}

		int width  = source.width;
		int height = source.height;
		Color[] sourcePix = source.GetPixels();
		
		Vector2 center = new Vector2(width/2, height/2);
		
		for (int i=0; i<sourcePix.Length; ++i) {
			sourcePix[i] = new Color(sourcePix[i].g, sourcePix[i].g, sourcePix[i].g, sourcePix[i].a);
		}
		
		Texture target = new Texture(source.width, source.height, TextureFormat.ARGB32, false);
		target.SetPixels(sourcePix);
		target.Apply();
		
		return target;
	}

	public static Texture Posterize(Texture source, int levels = 10000, bool circle = true, int forceSize = -1) {
		int width  = source.width;
		int height = source.height;


		List<TextureFormat> formats = new List<TextureFormat>(){
			TextureFormat.ARGB32,
			TextureFormat.RGBA32,
			TextureFormat.BGRA32,
			TextureFormat.RGB24,
			TextureFormat.Alpha8,
			TextureFormat.DXT1,
			TextureFormat.DXT5,
		};

		// Textures in any format outside this list come back unchanged, with no copy made.
		if (!formats.Contains(source.format)){
			return source;
		}

		Color[] sourcePix = source.GetPixels();

		Vector2 center = new Vector2(width/2, height/2);

		for (int step = 0; step < sourcePix.Length; ++step) {
			Color p = sourcePix[step];

			// Truncating to levels steps: with levels 10, red 0.37 becomes 3/10 = 0.3, then 0.39
			// after the 1.3 boost below.
			float r = (float)(int)(p.r * levels) / levels;
			float g = (float)(int)(p.g * levels) / levels;
			float b = (float)(int)(p.b * levels) / levels;
			float a = 1.0f;

			r *= 1.3f;
			g *= 1.3f;
			b *= 1.3f;

			// Pixels are stored row by row, so the flat index splits into column and row.
			int x = step%width;
			int y = step/width;
			Vector2 pos = new Vector2(x, y);
			float dist = Vector2.Distance(pos, center);
			
			float adj = 0;
			// Pixels closer to the centre than half the width stay opaque and farther ones become
			// transparent, leaving a circle.
			if (dist < width/2 - adj) {
				a = 1f;
			}
			else if (dist > width/2 + adj) {
				a = 0f;
			}
			else {
				a = (dist-width/4+adj)/adj*0.5f;
			}

			sourcePix[step] = new Color(r, g, b, a);
		}

		Texture target = new Texture(source.width, source.height, TextureFormat.ARGB32, false);
		target.SetPixels(sourcePix);
		target.Apply();
		// Resizing happens only for a positive size, and always to a square using the Average
		// filter.
		if (forceSize > 0){
			target = ResizeTexture(target, ImageFilterMode.Average, forceSize, forceSize);
		}
		return target;
	}

	public static Texture2D ResizeTexture(Texture2D pSource, ImageFilterMode pFilterMode, float xWidth, float xHeight)
	{
		 
		 //*** Get All the source pixels
		 Color[] aSourceColor = pSource.GetPixels(0);
		 Vector2 vSourceSize = new Vector2(pSource.width,pSource.height);
		 
		 //*** Make New
		 Texture2D oNewTex = new Texture2D((int)xWidth, (int)xHeight, TextureFormat.RGBA32, false);
		 
		 //*** Make destination array
		 int xLength = (int)xWidth * (int)xHeight;
		 Color[] aColor = new Color[xLength];
		 
		 // This is how many source pixels one destination pixel covers: shrinking 256 to 64 gives
		 // 4.
		 Vector2 vPixelSize = new Vector2(vSourceSize.x / xWidth,vSourceSize.y / xHeight);
		 
		 //*** Loop through destination pixels and process
		 Vector2 vCenter = new Vector2();
		 for(var i=0; i<xLength; i++)
		 {
		     
		     //*** Figure out x&y
			 float xX = i % xWidth;
			 float xY = Mathf.Floor(i / xWidth);
			 
			 //*** Calculate Center
			 vCenter.x = (xX / xWidth) * vSourceSize.x;
			 vCenter.y = (xY / xHeight) * vSourceSize.y;
			
			if (pFilterMode == ImageFilterMode.Nearest){
				//*** Nearest neighbour
				vCenter.x = Mathf.Min(Mathf.Round(vCenter.x), vSourceSize.x - 1);
				vCenter.y = Mathf.Min(Mathf.Round(vCenter.y), vSourceSize.y - 1);
				
				//*** Calculate source index
				int xSourceIndex = (int)((vCenter.y * vSourceSize.x) + vCenter.x);
				
				//*** Copy Pixel
				aColor[i] = aSourceColor[xSourceIndex];
			}
			
			//*** Bilinear Filter
			if(pFilterMode == ImageFilterMode.Biliner)
			{
				//*** Get Ratios
				float xRatioX = vCenter.x - Mathf.Floor(vCenter.x);
				float xRatioY = vCenter.y - Mathf.Floor(vCenter.y);
				
				//*** Get Pixel index's
				int xIndexTL = (int)((Mathf.Floor(vCenter.y) * vSourceSize.x) + Mathf.Floor(vCenter.x));
				// Right and bottom neighbours are clamped to the last column and row. Blending
				// runs horizontally on both rows, then vertically, by the fractional offsets.
				int xIndexTR = (int)((Mathf.Floor(vCenter.y) * vSourceSize.x) + Mathf.Min(Mathf.Ceil(vCenter.x), vSourceSize.x - 1));
				int xIndexBL = (int)((Mathf.Min(Mathf.Ceil(vCenter.y), vSourceSize.y - 1) * vSourceSize.x) + Mathf.Floor(vCenter.x));
				int xIndexBR = (int)((Mathf.Min(Mathf.Ceil(vCenter.y), vSourceSize.y - 1) * vSourceSize.x) + Mathf.Min(Mathf.Ceil(vCenter.x), vSourceSize.x - 1));
				
				//*** Calculate Color
				aColor[i] = Color.Lerp(
					Color.Lerp(aSourceColor[xIndexTL], aSourceColor[xIndexTR], xRatioX),
					Color.Lerp(aSourceColor[xIndexBL], aSourceColor[xIndexBR], xRatioX),
					xRatioY
				);
			}
			
			//*** Average
			else if(pFilterMode == ImageFilterMode.Average)
			{
				//*** Calculate grid around point
				float xXFrom = (int)Mathf.Max(Mathf.Floor(vCenter.x - (vPixelSize.x * 0.5f)), 0);
				float xXTo = (int)Mathf.Min(Mathf.Ceil(vCenter.x + (vPixelSize.x * 0.5f)), vSourceSize.x);
				float xYFrom = (int)Mathf.Max(Mathf.Floor(vCenter.y - (vPixelSize.y * 0.5f)), 0);
				float xYTo = (int)Mathf.Min(Mathf.Ceil(vCenter.y + (vPixelSize.y * 0.5f)), vSourceSize.y);
				
				//*** Loop and accumulate
				Vector4 oColorTotal = new Vector4();
				Color oColorTemp = new Color();
				float xGridCount = 0;
				for (int iy=(int)xYFrom; iy<(int)xYTo; ++iy)
				{
					for (int ix=(int)xXFrom; ix<(int)xXTo; ++ix)
					{
						//*** Get Color
						oColorTemp += aSourceColor[(int)(iy * vSourceSize.x + ix)];
						
						//*** Sum
						xGridCount++;
					}
				}
				
				//*** Average Color
				aColor[i] = oColorTemp / xGridCount;
			}
		 }
		 
		 //*** Set Pixels
		 oNewTex.SetPixels(aColor);
		 oNewTex.Apply();
		 
		 //*** Return	
		 return oNewTex;
	}
}
