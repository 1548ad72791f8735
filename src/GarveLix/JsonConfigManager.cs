/*
 * Saves objects to JSON files and loads them back, using one shared set of System.Text.Json
 * options: camelCase names, indented output and case-insensitive reading. Any path that lacks a
 * .json suffix gets one appended, so "UPSCfg" and "UPSCfg.json" name the same file. The
 * synchronous methods block on the async ones, which finish without awaiting, and rethrow their
 * exceptions unwrapped.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace GarveLix
{
    public static class JsonConfigManager
    {
        /// <summary>
        /// JSON序列化选项
        /// </summary>
        private static readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true,
            PropertyNameCaseInsensitive = true
        };

        /// <summary>
        /// 检查JSON文件是否存在
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>文件存在返回true，否则返回false</returns>
        public static bool FileExists(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                return false;

            // 确保文件路径包含.json扩展名
            if (!filePath.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                filePath += ".json";

            return File.Exists(filePath);
        }


        /// <summary>
        /// 异步将对象保存为JSON文件
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="obj">要保存的对象</param>
        /// <param name="filePath">文件路径</param>
        /// <returns>异步任务</returns>
        public static async Task SaveToFileAsync<T>(T obj, string filePath)
        {
            // This check sits outside the try, so it surfaces as an ArgumentNullException rather
            // than the wrapped InvalidOperationException.
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));


            // A bare file name has no folder part and is written to the working folder.
            string DirPath = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(DirPath) && !Directory.Exists(DirPath))
			{
                Directory.CreateDirectory(DirPath);
            }

            // 确保文件路径包含.json扩展名
            if (!filePath.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                filePath += ".json";

            try
            {
                string jsonString = JsonSerializer.Serialize(obj, _jsonOptions);
                // WriteAllText replaces any existing file with the new text.
                File.WriteAllText(filePath, jsonString);
            }
            catch (Exception ex)
            {
                // Serialization and I/O errors are rethrown with the original exception as
                // InnerException.
                throw new InvalidOperationException("保存JSON文件失败: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// 同步将对象保存为JSON文件
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="obj">要保存的对象</param>
        /// <param name="filePath">文件路径</param>
        public static void SaveToFile<T>(T obj, string filePath)
        {
            SaveToFileAsync(obj, filePath).GetAwaiter().GetResult();
        }

        /// <summary>
        /// 异步从JSON文件加载对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="filePath">文件路径</param>
        /// <returns>加载的对象</returns>
        public static async Task<T> LoadFromFileAsync<T>(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("文件路径不能为空");

            // 确保文件路径包含.json扩展名
            if (!filePath.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                filePath += ".json";

            // A missing file throws FileNotFoundException unwrapped, because this check sits
            // outside the try.
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("JSON文件不存在: " + filePath);
            }

            try
            {
                string jsonString = File.ReadAllText(filePath);
                // Case-insensitive matching lets both upsVolIn and UPSVolIn bind. For a reference
                // type T, a file that holds just null yields null.
                return JsonSerializer.Deserialize<T>(jsonString, _jsonOptions);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("加载JSON文件失败: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// 同步从JSON文件加载对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="filePath">文件路径</param>
        /// <returns>加载的对象</returns>
        public static T LoadFromFile<T>(string filePath)
        {
            // GetAwaiter().GetResult() rethrows the original exception type, unlike Task.Wait,
            // which wraps it in an AggregateException.
            return LoadFromFileAsync<T>(filePath).GetAwaiter().GetResult();
        }
    }
}
