/*
 * Appends one tab-separated line (time, name, detail) per user operation to a record file, either
 * on the caller's thread or on a thread-pool task.
 */
using MovieMaker.Common.Utls;
using MovieMaker.Infrastructure.Interfaces;
using System;
using System.IO;
using System.Threading.Tasks;

namespace MovieMaker.Infrastructure
{
    /// <summary>Appends each operation (time, name, detail) to the user operation record in the user's local data.</summary>
    public class UserOperateData : IUserOperateData
    {
        private readonly string _recordFile = Path.Combine(PathUtils.DataPath, "UserOperate.log");
        /// <summary>
        /// This lock serializes appends from concurrent tasks so that lines do not interleave and
        /// writers do not collide on the shared file.
        /// </summary>
        private readonly object _lock = new object();

        public void GeneralOperate(string operateName, string operateDetail, bool isAsync)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}\t{operateName}\t{operateDetail}{Environment.NewLine}";
            if (isAsync)
            {
                // The task is not awaited: the caller returns at once and never sees an error from
                // the append.
                Task.Run(() => Append(line));
            }
            else
            {
                Append(line);
            }
        }

        private void Append(string line)
        {
            lock (_lock)
            {
                File.AppendAllText(_recordFile, line);
            }
        }
    }
}
