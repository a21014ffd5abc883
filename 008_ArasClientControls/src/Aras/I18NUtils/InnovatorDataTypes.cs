/*
 * Two internal enumerations: one names Innovator data types and one names date display patterns.
 * In each, zero means undefined and every other member has its own power-of-two value.
 */
namespace Aras.I18NUtils
{
    internal enum InnovatorDataTypes
    {
        undefined = 0,
        /// <summary>
        /// Without the trailing underscore, members such as string, float and decimal would clash
        /// with C# keywords.
        /// </summary>
        string_ = 1,
        text_ = 2,
        integer_ = 4,
        float_ = 8,
        decimal_ = 16,
        boolean_ = 32,
        date_ = 64,
        image_ = 128,
        md5_ = 256,
        sequence_ = 512,
        item_ = 1024,
        list_ = 2048,
        filter_list_ = 4096,
        color_list_ = 8192,
        color_ = 16384,
        federated_ = 32768,
        formatted_text_ = 65536,
        foreign_ = 131072,
        ml_string_ = 262144
    }

    internal enum InnovatorDatePatterns
    {
        undefined = 0,
        short_date = 1,
        short_date_time = 2,
        long_date = 4,
        long_date_time = 8
    }
}
