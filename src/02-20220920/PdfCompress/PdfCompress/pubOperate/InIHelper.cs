/*
 * Reads and writes single key values in INI files through the Windows profile-string functions in
 * kernel32. InIHelper is the static entry point: ReadConfig converts the stored text to the
 * requested type, and WriteConfig creates the file first when needed. Both build an IniFile for
 * the path and call its read or write method. Nothing is cached, so every call goes to the file.
 */
using System;
using System.IO;

namespace PubOperate
{
    #region 读写INI文件--InIHelper
    /// <summary>
    /// INI文件辅助操作类
    /// </summary>
    public class InIHelper
    {
        #region 读INI文件一段写内容
        /// <summary>
        /// 读INI文件一段内容
        /// </summary>
        /// <typeparam name="T">读取的内容类型</typeparam>
        /// <param name="file">文件路径，绝对路径</param>
        /// <param name="section">段落名</param>
        /// <param name="key">键名</param>
        public static T ReadConfig<T>(string file, string section, string key)
        {
            // A missing file, a missing key or an empty value all give default(T), so
            // ReadConfig<int> returns 0 in each case. Enums parse case-insensitively, so "red"
            // yields Red, while other types go through Convert.ChangeType, so "42" becomes 42 and
            // unconvertible text throws.
            if (File.Exists(file))
            {
                //将文件路径，绝对路径传到IniFile方法里面
                IniFile inif = new IniFile(file);
                //读配置中key的值，以字符串的形式返回
                string strValue = inif.ReadContentValue(section, key);
                //如果读出的值为空，则返回类型默认值
                if (string.IsNullOrEmpty(strValue))
                    return default(T);
                //判断是否是枚举类型
                else if (typeof(T).IsEnum)
                    return (T)Enum.Parse(typeof(T), strValue, true);
                else
                    return (T)Convert.ChangeType(strValue, typeof(T));
            }
            else
                return default(T);
        }
        #endregion

        #region 写INI配置文件
        /// <summary>
        /// 写入配置
        /// </summary>
        /// <param name="file">文件路径</param>
        /// <param name="section">节点</param>
        /// <param name="key">首字段</param>
        /// <param name="value">值</param>
        public static void WriteConfig(string file, string section, string key, string value)
        {
            // A null or empty path returns without writing anything.
            if (string.IsNullOrEmpty(file))
                return;

            // A missing file is created empty, and the using block closes the stream at once so
            // the kernel32 call can then open it.
            if (!File.Exists(file))
                using (FileStream fs = new FileStream(file, FileMode.Create)) { }

            IniFile inif = new IniFile(file);
            inif.WriteContentValue(section, key, value);
        }
        #endregion
    }
    #endregion

    #region 读写INI文件--IniFile
    /// <summary>
    /// IniFile的读写类
    /// </summary>
    public class IniFile
    {
        #region 构造
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="path">配置文件路径</param>
        public IniFile(string path)
        {
            // The path is stored as given; the profile functions look for a bare file name in the
            // Windows directory, so reaching a file elsewhere needs a full path.
            Path = path;
        }
        #endregion

        #region 属性
        //INI文件路径  
        public string Path;
        #endregion

        #region 导入系统的方法
        //WritePrivateProfileString(写INI文件的内容)  
        [System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filepath);

        //GetPrivateProfileString(读INI文件内容)  
        [System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retval, int size, string filePath);
        #endregion

        #region 写INI文件的内容
        /// <summary>  
        /// 写INI文件的内容  
        /// </summary>  
        /// <param name="section">段落</param>  
        /// <param name="key">键</param>  
        /// <param name="iValue">值</param>  
        public void WriteContentValue(string section, string key, string iValue)
        {
            // Adds or replaces key in section; the kernel32 return value is not checked here.
            WritePrivateProfileString(section, key, iValue, Path);
        }
        #endregion

        #region 读取INI的内容
        /// <summary>  
        /// 读取INI的内容  
        /// </summary>  
        /// <param name="Section">段落</param>  
        /// <param name="key">键</param>  
        public string ReadContentValue(string Section, string key)
        {
            //每次从ini中读取多少字节  
            System.Text.StringBuilder temp = new System.Text.StringBuilder(1024);
            //当前实例化类的配置文件路径  
            GetPrivateProfileString(Section, key, "", temp, 1024, Path);
            // Reads into a 1024-character buffer with an empty default, so a missing section or
            // key returns an empty string, and longer values come back truncated.
            return temp.ToString();
        }
        #endregion
    }
    #endregion
}
