/*
 * Carries an ApplicationSetting instance as the payload of a settings-updated message.
 */
using TellaVio.Entities;

namespace TellaVio.Web.Libs.Messages;

public class ApplicationSettingUpdatedMessage
{
    public ApplicationSettingUpdatedMessage(ApplicationSetting applicationSetting)
    {
        ApplicationSetting = applicationSetting;
    }

    public ApplicationSetting ApplicationSetting { get; }
}
