/*
 * Turns a category name into DataCategory with Enum.TryParse; on null or unknown text it returns
 * the enum's zero value instead of throwing.
 */
using System;

namespace BELNEZA.Plugin
{
    public static class CategoryExtension
    {
        /// <summary>
        /// 类别字符串转换为枚举
        /// </summary>
        public static DataCategory Parse(string content)
        {
            DataCategory category;
            Enum.TryParse<DataCategory>(content, out category);

            return category;
        }
    }
}
