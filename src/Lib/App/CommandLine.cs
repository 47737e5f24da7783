/*
 * Parses command-line arguments into a map from each option name to the list of values that follow
 * it, and answers queries on that map. Both constructors run the same parse; the parameterless one
 * uses the process's own arguments. A token that starts with "/" or "-" opens an option, and later
 * plain tokens attach to the most recent option. For example, {"a", "/x", "1", "2", "-y"} gives ""
 * → [a], x → [1, 2] and y → [], so Count is 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lib.App
{
    /// <summary>
    /// コマンドラインの解析を提供します。
    /// </summary>
    public class CommandLine
    {
        /// <summary>
        /// Marks are checked in order, and the first one that matches is cut from the token to give
        /// the option name.
        /// </summary>
        readonly List<string> marks = new List<string> { "/", "-" };
        readonly Dictionary<string, List<string>> options = new Dictionary<string, List<string>>();

        /// <summary>
        /// <see cref="CommandLine"/>の新しいインスタンスを初期化します。
        /// </summary>
        public CommandLine()
        {
            // Skip(1) drops the first element, which GetCommandLineArgs fills with the program
            // name.
            GetOptions(Environment.GetCommandLineArgs().Skip(1).ToArray());
        }

        /// <summary>
        /// <see cref="CommandLine"/>の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="args">コマンドライン文字配列</param>
        public CommandLine(string[] args)
        {
            GetOptions(args);
        }

        private void GetOptions(string[] args)
        {
            // option carries the most recent option name across iterations. It stays null until
            // the first option or leading value is seen.
            string option = null;

            foreach (string arg in args)
            {
                bool isOption = false;
                foreach (string mark in marks)
                {
                    if (arg.StartsWith(mark))
                    {
                        option = arg.Substring(mark.Length);
                        isOption = true;
                        break;
                    }
                }
                if (isOption)
                {
                    // A repeated option keeps its earlier values, so "/x 1 /x 2" gives x → [1, 2].
                    if (!options.ContainsKey(option))
                    {
                        options[option] = new List<string>();
                    }
                }
                else
                {
                    // Values that come before any option go under the empty-string key, which then
                    // also counts as an option in HasOption and Count.
                    if (option == null)
                    {
                        option = "";
                        options[option] = new List<string>();
                    }
                    options[option].Add(arg);
                }
            }
        }

        /// <summary>
        /// 指定されたオプションが存在するするか調べます。
        /// </summary>
        /// <param name="option">オプション</param>
        /// <returns>
        /// 存在すれば <c>true</c>、存在しなければ<c>false</c>
        /// </returns>
        public bool HasOption(string option)
        {
            return options.ContainsKey(option);
        }

        /// <summary>
        /// オプションの値を取得します。
        /// </summary>
        /// <param name="option">オプション</param>
        /// <returns>
        /// オプションの値
        /// オプションまたはその値が存在しなければ <c>null</c> を戻します。
        /// </returns>
        /// <remarks>
        /// 引数の少ない方から１番目の値を戻します。
        /// </remarks>
        public string GetValue(string option)
        {
            // An option given without a value, such as "/v", is present, but GetValue still
            // returns null for it, just as for an absent option. Use HasOption to tell the two
            // cases apart.
            if (this.HasOption(option) && this.options[option].Count > 0)
            {
                return options[option].First();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// オプションの全ての値を取得します。
        /// </summary>
        /// <param name="option">オプション</param>
        /// <returns>
        /// オプションの値
        /// オプションが存在しなければ <c>null</c> を戻します。
        /// オプションが存在しても値が存在しなければ空の <c>String</c> 配列を戻します。
        /// </returns>
        public string[] GetValues(string option)
        {
            if (this.HasOption(option))
            {
                // ToArray returns a new array, so changing the result leaves the parsed values
                // unchanged.
                return options[option].ToArray();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// オプションの数を取得します。
        /// </summary>
        /// <value>オプションの数</value>
        public int Count
        {
            get { return this.options.Count; }
        }
    }
}
