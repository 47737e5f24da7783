/*
 * Contract for a settings store addressed by section and key, with typed setters and getters for
 * strings, ints, decimals and bools. Each getter takes the value to return when nothing is stored,
 * and the int and decimal overloads also take a min and max.
 */
namespace Lib.App.Setting {
	public interface ISetting {
		void SetString(string section, string key, string value);
		string GetString(string section, string key, string defaultValue);

		void SetInt(string section, string key, int value);
		int GetInt(string section, string key, int defaultValue);
		int GetInt(string section, string key, int defaultValue, int min, int max);

		void SetDecimal(string section, string key, decimal value);
		decimal GetDecimal(string section, string key, decimal defaultValue);
		decimal GetDecimal(string section, string key, decimal defaultValue, decimal min, decimal max);

		void SetBool(string section, string key, bool value);
		bool GetBool(string section, string key, bool defaultValue);

		/// <summary>
		/// Removes a whole section, or a single key within a section.
		/// </summary>
		void DeleteSection(string section);
		void DeleteValue(string section, string key);
	}
}
