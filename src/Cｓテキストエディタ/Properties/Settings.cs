/*
 * A per-user settings class built on ApplicationSettingsBase. Default is one shared, synchronized
 * instance. Each property reads and writes the base indexer under a key equal to its own name. The
 * default attribute strings are converted to the property's type when no stored value exists.
 * Changes persist only when Save is called, which MainWindow does on closing.
 */
using System.Configuration;

namespace Cｓテキストエディタ.Properties
{
    // 実行をまたいで保持する設定（ユーザーごと）
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access to the values is thread-safe. Every
        /// caller shares this one object.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        // 直近に開いたURL
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DefaultUrl
        {
            // The key must match the property name exactly. The indexer throws
            // SettingsPropertyNotFoundException for an unknown key.
            get { return (string)this["DefaultUrl"]; }
            set { this["DefaultUrl"] = value; }
        }

        // 直近の入力内容（検索など）
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DefaultCommand
        {
            get { return (string)this["DefaultCommand"]; }
            set { this["DefaultCommand"] = value; }
        }

        // ChatGPTウィンドウの位置と大きさ
        [UserScopedSetting]
        [DefaultSettingValue("600")]
        public double chatGPTWindowWidth
        {
            // The default "600" is converted to double, which the unboxing cast needs. A value of
            // another type would make the cast throw.
            get { return (double)this["chatGPTWindowWidth"]; }
            set { this["chatGPTWindowWidth"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("800")]
        public double chatGPTWindowHeight
        {
            get { return (double)this["chatGPTWindowHeight"]; }
            set { this["chatGPTWindowHeight"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double chatGPTWindowTop
        {
            // Top and Left both default to 0, the top-left corner of the screen.
            get { return (double)this["chatGPTWindowTop"]; }
            set { this["chatGPTWindowTop"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double chatGPTWindowLeft
        {
            get { return (double)this["chatGPTWindowLeft"]; }
            set { this["chatGPTWindowLeft"] = value; }
        }

        // ダークテーマ
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DarkThemeFlag
        {
            // The default "False" parses to false, so the light theme is used until the user
            // switches.
            get { return (bool)this["DarkThemeFlag"]; }
            set { this["DarkThemeFlag"] = value; }
        }
    }
}
