// Stand-in for the maker's utility library BELNEZA.Utility, which can't be had: the program's folder.
using System;

namespace BELNEZA.Utility.Path
{
    public static class CommonPath
    {
        /// <summary>
        /// 程序所在文件夹，以分隔符结尾
        /// </summary>
        public static string ModulePath()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            char separator = System.IO.Path.DirectorySeparatorChar;
            return dir.EndsWith(separator.ToString()) ? dir : dir + separator;
        }
    }
}
