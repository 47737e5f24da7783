/*
 * Helpers for the EPUB tool. They build title and creator arrays from optional strings, pack a
 * folder into an .epub or unpack one into a folder in the background, choose a text encoding from
 * settings, and load a tab-separated ruby dictionary. The public pack and unpack methods check
 * paths synchronously and throw before any work starts. The private async overloads then run on
 * the thread pool while toolRunning counts active jobs.
 */
namespace EpubWriter.Util {
	using EpubWriter.Properties;
	using Lib.IO;
	using Lib.IO.Epub;
	using Lib.Text;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.IO.Compression;
	using System.Linq;
	using System.Text;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Interop;

	public static class EpubUtil {
		public static BookTitle[] MakeTitles(string main) {
			return EpubUtil.MakeTitles(main, null);
		}

		/// <summary>
		/// An empty main yields an empty array and drops sub too. Main alone gives one untyped
		/// title; main with sub gives two titles, tagged main and subtitle.
		/// </summary>
		public static BookTitle[] MakeTitles(string main, string sub) {
			List<BookTitle> list = new List<BookTitle>();
			if( !string.IsNullOrEmpty(main) ) {
				if( string.IsNullOrEmpty(sub) ) {
					list.Add(new BookTitle(main));
                } else {
					list.Add(new BookTitle(main, BookTitle.TitleTypeMain));
					list.Add(new BookTitle(sub, BookTitle.TitleTypeSubtitle));
				}
			}
			return list.ToArray();
		}

		public static BookCreator[] MakeCreators(string aut) {
			return EpubUtil.MakeCreators(aut, null, null);
        }

        /// <summary>
        /// No author means no creators at all, even if ill or trl are given. An author alone gets
        /// no role; once an illustrator or translator is present, every entry carries its role.
        /// </summary>
        public static BookCreator[] MakeCreators(string aut, string ill, string trl) {
            List<BookCreator> list = new List<BookCreator>();
			if( !string.IsNullOrEmpty(aut) ) {
                if( string.IsNullOrEmpty(ill) && string.IsNullOrEmpty(trl) ) {
					list.Add(new BookCreator(aut));
                } else {
					list.Add(new BookCreator(aut, BookCreator.RoleAut));
					if( !string.IsNullOrEmpty(ill) ) {
						list.Add(new BookCreator(ill, BookCreator.RoleIll));
                    }
                    if( !string.IsNullOrEmpty(trl) ) {
						list.Add(new BookCreator(trl, BookCreator.RoleTrl));
                    }
                }
            }
			return list.ToArray();
        }

		#region Tools
		/// <summary>
		/// Count of pack and unpack jobs now running. It changes only through Interlocked, so
		/// background jobs can update it from other threads.
		/// </summary>
		private static int toolRunning;

		public static int ToolRunning {
			// CompareExchange with 0 and 0 never changes the value and returns it, so it acts as
			// an atomic read.
			get { return Interlocked.CompareExchange(ref toolRunning, 0, 0); }
        }

		/// <summary>
		/// All checks run on the caller's thread, so a missing folder, an existing target, or a
		/// missing mimetype file throws here. Example: folder book packs to book.epub beside it.
		/// </summary>
		public static void PackAsync(string name) {
			if( !Directory.Exists(name) ) {
                throw new DirectoryNotFoundException();
            }
			string mimetype = "mimetype";
			string destName = name + ".epub";
			if( File.Exists(destName) ) {
				throw new IOException(Resources.ErrorFileAlreadyExists);
			}
			if( Directory.Exists(destName) ) {
				throw new IOException(Resources.ErrorFolderAlreadyExists);
			}
			if( !File.Exists(Path.Combine(name, mimetype)) ) {
				throw new FileNotFoundException(Resources.ErrorMimeTypeNotFound, mimetype);
			}
			PackAsync(name, destName, mimetype);
        }

		/// <summary>
		/// Returns to the caller at the first await, and the counter stays raised while the archive
		/// is written. A failure in the background deletes the partial archive, so a retry can
		/// write it again.
		/// </summary>
		private async static void PackAsync(string name, string dest, string mimetype) {
			Interlocked.Increment(ref toolRunning);
			string mimetypeFn = Path.Combine(name, mimetype);
			Task task = Task.Run(() => {
				using(FileStream fs = File.OpenWrite(dest)) {
					using(ZipFileCreator zip = new ZipFileCreator(fs)) {
						// The EPUB container format requires mimetype as the first entry, stored
						// uncompressed, so it is written before the walk.
						zip.AddEntryFromFile(mimetype, mimetypeFn, CompressionLevel.NoCompression);
						bool found = false;
						// The pattern is a regular expression tested against each file name, and
						// ".*" matches every file.
						Lib.IO.DirectoryFinder.DirectoryFinder.FindDirectoriesAndFiles(name, ".*", (bool bdir, string p) => {
							// Makes the entry name relative to the folder, with forward slashes.
							// Folder book and path book\OEBPS\a.xhtml give \OEBPS\a.xhtml, then
							// OEBPS/a.xhtml.
							string entryName = p.Substring(name.Length).Replace(Path.DirectorySeparatorChar, '/');
							if( entryName.StartsWith("/") ) {
								entryName = entryName.Substring(1);
							}
							if( bdir ) {
								zip.AddDirectoryEntry(entryName);
								return;
							}
							// Skips the mimetype file when the walk reaches it, since it was added
							// first. The comparison ignores case, and found limits the skip to one
							// file.
							if( !found && p.ToLower() == mimetypeFn.ToLower() ) {
								found = true;
								return;
							}
							zip.AddEntryFromFile(entryName, p);
						});
					}
				}
			});
			try {
				await task;
			} catch( Exception ) {
				File.Delete(dest);
			} finally {
				Interlocked.Decrement(ref toolRunning);
			}
		}

		/// <summary>
		/// Accepts only a name ending in .epub, in any case. The checks throw on the caller's
		/// thread before extraction starts.
		/// </summary>
		public static void UnpackAsync(string name) {
			if( Path.GetExtension(name).ToLower() != ".epub" ) {
				// .epub で無いときはエラー
				throw new IOException(Resources.ErrorFileNotEpub);
			}
			if( !File.Exists(name) ) {
				throw new FileNotFoundException();
			}
			// Strips the extension to name the target folder, so book.epub unpacks into book.
			string destName = name.Substring(0, name.Length - Path.GetExtension(name).Length);
			if( File.Exists(destName) ) {
				throw new IOException(Resources.ErrorFileAlreadyExists);
			}
			if( Directory.Exists(destName) ) {
				throw new IOException(Resources.ErrorFolderAlreadyExists);
			}
			UnpackAsync(name, destName);
		}

		/// <summary>
		/// A failure in the background deletes the partial folder, so a retry can write it again.
		/// </summary>
		private async static void UnpackAsync(string name, string dest) {
			Interlocked.Increment(ref toolRunning);
			Task task = Task.Run(() => {
				ZipFile.ExtractToDirectory(name, dest);
			});
			try {
				await task;
			} catch( Exception ) {
				if( Directory.Exists(dest) ) {
					Directory.Delete(dest, true);
				}
			} finally {
				Interlocked.Decrement(ref toolRunning);
			}
		}

		#endregion

		#region Settings

		/// <summary>
		/// With the auto setting, or when the configured name is not a known encoding, TextAnalyzer
		/// detects the encoding from the bytes. Otherwise the configured encoding is used whatever
		/// the bytes hold.
		/// </summary>
		public static Encoding GetEncoding(byte[] bytearr) {
			if( AppSettings.Instance.TextEncoding == AppSettings.TextEncodingAuto ) {
				return TextAnalyzer.GetEncoding(bytearr);
			}
			try {
				return Encoding.GetEncoding(AppSettings.Instance.TextEncoding);
			} catch( Exception ) {
				return TextAnalyzer.GetEncoding(bytearr);
			}
		}

		#endregion

		#region RubyDictionary

		/// <summary>
		/// Reads the file, found relative to the application directory, twice: once as bytes to
		/// choose the encoding, then as lines in that encoding.
		/// </summary>
		public static RubyDictionary LoadRubyDictionary(string name) {
			// Load Ruby Dictionary
            string fn = Path.Combine(Lib.App.AppInfo.Instance.Dir, name);

            byte[] bytearr = File.ReadAllBytes(fn);
            Encoding encoding = GetEncoding(bytearr);
            return ParseRubyDictionary(File.ReadAllLines(fn, encoding));
        }

        /// <summary>
        /// Splits each line on tabs and skips lines with fewer than two fields. Field 0 names the
        /// element, and the later fields are read in pairs as targets. Two fields A, B widen to A,
        /// A, B, giving target (A, B). Four fields A, B, C, D give target (B, C) and drop D,
        /// because the loop needs both items of a pair.
        /// </summary>
        public static RubyDictionary ParseRubyDictionary(string[] lines) {
			RubyDictionary dict = new RubyDictionary();
			foreach( string line in lines ) {
				// string の分割
				string[] fields = line.Split(new char[] { '\t' });
				if( fields.Length >= 2 ) {
					if( fields.Length == 2 ) {
						fields = new string[] { fields[0], fields[0], fields[1] };
					}
					RubyDictionaryElement rdelem = new RubyDictionaryElement(fields[0]);
					dict.Add(rdelem);
					for( int i = 1 ; i + 1 < fields.Length ; i += 2 ) {
						rdelem.AddTarget(fields[i], fields[i + 1]);
					}
				}
			}
			return dict;
		}

		#endregion
	}
}
