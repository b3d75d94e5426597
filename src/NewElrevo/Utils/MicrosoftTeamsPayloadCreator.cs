/*
 * Builds a webhook message card for an exception, with a title, a fixed summary and a theme
 * colour. It holds one section of environment facts and one section with the caller's message
 * text. Fact values are computed at call time from services resolved through IoC, so Create needs
 * those services registered.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.InteropServices;
using Lunacy.Base;
using Lunacy.Gdf.Abstract;
using Lunacy.Logging;

namespace NewElrevo.Utils;

public class MicrosoftTeamsPayloadCreator
{
    public const string ElrevoXWebHookUrl =
        "https://teams-webhook.example/webhookb2/WEBHOOK_ID_PLACEHOLDER/IncomingWebhook/WEBHOOK_KEY_PLACEHOLDER";

    /// <summary>
    /// Sections are added in a fixed order, facts first and then the message text. ExceptionHandler
    /// passes the full exception string as message.
    /// </summary>
    public MicrosoftTeamsPayload Create(string title, string message, string themeColor = "FF8888")
    {
        var payload = new MicrosoftTeamsPayload
        {
            Title = title,
            Summary = "Exception",
            ThemeColor = themeColor
        };

        var facts = new List<MessageFact>
        {
            new()
            {
                Name = "App",
                Value = GetAppInfo()
            },
            new()
            {
                Name = "OS",
                Value = GetOsInfo()
            },
            new()
            {
                Name = "Device",
                Value = GetDeviceInfo()
            }
        };

        var section = new MessageSection
        {
            Facts = facts
        };

        payload.Sections.Add(section);

        var section2 = new MessageSection
        {
            Text = message
        };

        payload.Sections.Add(section2);

        return payload;
    }

    private string GetAppInfo()
    {
        // Uptime is the whole seconds since Core.LaunchTime, truncated by the int cast. The
        // working set is turned from bytes into whole megabytes by two integer divisions; for
        // example, 157,286,400 bytes gives 150MB.
        return
            $"{IoC.Get<IAppUpdateService>().AppVersion} ({IoC.Get<IEnvironmentService>().AppVariant}), {(int)(DateTime.UtcNow - Core.LaunchTime).TotalSeconds}s, {Environment.WorkingSet / 1024 / 1024}MB usage, {Environment.MachineName}/{Environment.UserName}";
    }

    private string GetOsInfo()
    {
        return
            $"{IoC.Get<IEnvironmentService>().OsName} {RuntimeInformation.OSArchitecture}: {RuntimeInformation.OSDescription}";
    }

    private string GetDeviceInfo()
    {
        return $"{Environment.ProcessorCount} cores";
    }
}
