/*
 * Key-based settings store from ISoftwareUpgradeServer.GetSettingsServer: read SettingItem entries
 * by key list, write them back, query allowed values.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Ixvera.IFace.Swup
{
    [SuppressMessage("", "S3604")]
    public interface ISettings {
    
        List<SettingItem> GetSetting(List<string> keys);
    
        void SetSetting(List<SettingItem> items);
    
        PossibleValues GetPossibleValues(string key);
    }
}
