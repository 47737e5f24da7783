/*
 * Classifies file names by extension for the EPUB tool and makes names unique within a list. The
 * extension tests lower-case their input, so .JPG and .jpg count alike, and FixFileName builds on
 * ExtToLower to pick a free name.
 */
namespace EpubWriter.Util {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	public static class FileUtil {
		private static readonly string[] allExts = new string[] { ".txt", ".xhtml", ".css", ".jpg", ".jpeg", ".png", ".gif", ".svg", ".mp3", ".aac", ".m4a", ".mp4" };

		public static string[] AllExts {
			get { return allExts; }
        }

		public static bool IsTextExt(string ext) {
			if( ext.ToLower() == ".txt" || ext.ToLower() == ".xhtml" ) {
				return true;
			}
			return false;
		}

		public static bool IsImageExt(string ext) {
			List<string> imageExts = new List<string>()
			{
				".jpg",
				".jpeg",
				".png",
				".gif",
				".svg"
			};
			if( imageExts.Contains(ext.ToLower()) ) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same set as IsImageExt without .svg, so SVG files are not accepted as covers.
		/// </summary>
		public static bool IsCoverImageExt(string ext) {
			List<string> imageExts = new List<string>()
			{
				".jpg",
				".jpeg",
				".png",
				".gif",
			};
			if( imageExts.Contains(ext.ToLower()) ) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Drops any directory part and lower-cases only the extension: dir\Pic.JPG becomes
		/// Pic.jpg.
		/// </summary>
		public static string ExtToLower(string fileName) {
			if( string.IsNullOrEmpty(fileName) ) {
				return "";
			}
			return Path.GetFileNameWithoutExtension(fileName) + Path.GetExtension(fileName).ToLower();
		}

		/// <summary>
		/// Tries the lower-cased name first, then appends 0, 1, 2 and so on before the extension.
		/// With Pic.PNG and a list holding Pic.png and Pic0.png, the result is Pic1.png. Contains
		/// is case-sensitive and the list is not updated, so the caller must add the result.
		/// </summary>
		public static string FixFileName(List<string> list, string fileName) {
			string ret = ExtToLower(fileName);
			int ctr = 0;
			while( list.Contains(ret) ) {
				ret = Path.GetFileNameWithoutExtension(fileName) + ctr + Path.GetExtension(fileName).ToLower();
				ctr++;
			}
			return ret;
        }
    }
}
