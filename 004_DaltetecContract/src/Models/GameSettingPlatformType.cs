using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Daltetec.Contract.Models
{
    /// <summary>
    /// Bit-flag platforms serialized by name; All is -1, whose set bits include every flag, e.g.
    /// All &amp; Web == Web.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [Flags]
    public enum GameSettingPlatformType
    {
        Desktop = 1,
        Mobile = 2,
        IOS = 4,
        Android = 8,
        Web = 16,
        WebGL = 32,
        Flash = 64,
        All = -1
    }
}
