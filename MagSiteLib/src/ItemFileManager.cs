/*
 * Keeps the on-disk directories that belong to an item, its attached content and its resize cache,
 * in step when items are copied, moved or deleted. Each public method gets the directory paths per
 * kind from FileLayout (source, destination and backup, plus a ".tmp" staging directory for
 * copies) and runs under a lock on the ItemFileManager type, so these operations never overlap
 * within the process. Copy and move end with the same swap: the existing destination is renamed to
 * the backup path, then the new contents take the destination name. The backup therefore holds the
 * previous destination until the next copy, move or removal clears it.
 */
using System.IO;

namespace MagSiteLib
{
    /// <summary>
    /// アイテムファイル本体と expansion content へのファイル操作をまとめたクラス
    /// </summary>
    public class ItemFileManager
    {
        /// <summary>
        /// A recursive delete that does nothing when the directory is missing, so callers need not
        /// check first.
        /// </summary>
        private static void removeDirectoryIfExist(string directoryPath) {
            if (Directory.Exists(directoryPath)) {
                Directory.Delete(directoryPath, true);
            }
        }

        /// <summary>
        /// Creates the destination if needed, copies every file at this level, then recurses into
        /// each subdirectory under the same name.
        /// </summary>
        private static void recursiveCopy(string srcDirectory, string dstDirectory) {
            if (!Directory.Exists(dstDirectory)) {
                Directory.CreateDirectory(dstDirectory);
            }

            foreach (string file in Directory.GetFiles(srcDirectory)) {
                // File.Copy without the overwrite flag throws if the target file exists, which is
                // why copySub clears the temp directory first.
                File.Copy(file, Path.Combine(dstDirectory, Path.GetFileName(file)));
            }

            foreach (string directory in Directory.GetDirectories(srcDirectory)) {
                recursiveCopy(directory, Path.Combine(dstDirectory, Path.GetFileName(directory)));
            }
        }

        /// <summary>
        /// CopyAttachedFiles のサブルーチンです。
        /// 
        /// {srcDirectory}を{tempDirectory}へコピーし、
        /// {bakDirectory}を削除します。
        /// 
        /// </summary>
        /// <param name="srcDirectory">コピー元</param>
        /// <param name="dstDirectory">コピー先(最終)</param>
        /// <param name="tempDirectory">コピー先(一時)</param>
        /// <param name="bakDirectory">バックアップ用作業ディレクトリ</param>
        /// <returns>実際にコピーを行ったかどうか</returns>
        private static bool copySub(
            string srcDirectory,
            string dstDirectory,
            string tempDirectory,
            string bakDirectory
            )
        {
            // When the source kind is missing, nothing is touched and false is returned, so the
            // caller keeps the destination as it is.
            if (Directory.Exists(srcDirectory)) {
                // Clears a temp directory left by an earlier failed run so that the copy starts
                // empty and File.Copy does not hit existing files.
                removeDirectoryIfExist(tempDirectory);
                recursiveCopy(srcDirectory, tempDirectory);

                // The old backup is deleted now so that the later swap can move the current
                // destination into a free backup path.
                removeDirectoryIfExist(bakDirectory);
                return true;
            }
            return false;
        }

        /// <summary>
        /// あるアイテムから別のアイテムへコンテンツを複製する
        /// </summary>
        /// <param name="srcItemID">コピー前(複製元)のアイテム</param>
        /// <param name="dstItemID">コピー後(複製先)のアイテム</param>
        public static void CopyAttachedFiles(ItemID srcItemID, ItemID dstItemID)
        {
            // The lock is on the type object, so it is shared by CopyAttachedFiles,
            // MoveAttachedFiles and RemoveAttachedFiles.
            lock (typeof(ItemFileManager)) {
                // コンテンツ関連のファイル
                string contentSrcDir = FileLayout.GetAttachedDirectoryNameWithoutMkDir(srcItemID);
                string contentDstDir = FileLayout.GetAttachedDirectoryNameWithoutMkDir(dstItemID);
                // The temp path is the destination with a suffix, for example ".../X" becomes
                // ".../X.tmp", so it sits next to the destination.
                string contentTempDir = contentDstDir + ".tmp";
                string contentBakDir = FileLayout.GetAttachedDirectoryNameForBackupWithoutMkDir(dstItemID);
                // Both kinds are fully copied into their temp directories before either
                // destination is swapped, so if the cache copy throws, the content destination is
                // still unchanged.
                bool contentChanged = copySub(contentSrcDir, contentDstDir, contentTempDir, contentBakDir);

                // キャッシュ関連のファイル
                string cacheSrcDir = FileLayout.GetResizeCacheDirectoryNameWithoutMkDir(srcItemID);
                string cacheDstDir = FileLayout.GetResizeCacheDirectoryNameWithoutMkDir(dstItemID);
                string cacheTempDir = cacheDstDir + ".tmp";
                string cacheBakDir = FileLayout.GetResizeCacheDirectoryNameForBackupWithoutMkDir(dstItemID);
                bool cacheChanged = copySub(cacheSrcDir, cacheDstDir, cacheTempDir, cacheBakDir);

                // Only kinds that were actually copied are swapped. A kind with no source keeps
                // its old destination and its old backup.
                if (contentChanged) {
                    if (Directory.Exists(contentDstDir)) {
                        // The current destination is kept as the backup rather than deleted. The
                        // temp copy then takes its name.
                        AlternativeDirectory.Move(contentDstDir, contentBakDir);
                    }
                    AlternativeDirectory.Move(contentTempDir, contentDstDir);
                }

                if (cacheChanged) {
                    if (Directory.Exists(cacheDstDir)) {
                        AlternativeDirectory.Move(cacheDstDir, cacheBakDir);
                    }
                    AlternativeDirectory.Move(cacheTempDir, cacheDstDir);
                }
            }
        }

        /// <summary>
        /// あるアイテムから別のアイテムへコンテンツを移動する
        /// </summary>
        /// <param name="srcItemID">移動前(移動元)のアイテム</param>
        /// <param name="dstItemID">移動後(移動先)のアイテム</param>
        public static void MoveAttachedFiles(ItemID srcItemID, ItemID dstItemID)
        {
            lock (typeof(ItemFileManager)) {
                // These flags record which kinds exist at the source, so that backups are cleared
                // and swaps are done only for those kinds.
                bool srcContentExists = false;
                bool srcCacheExists = false;

                // コンテンツ関連のファイル
                string contentSrcDir = FileLayout.GetAttachedDirectoryNameWithoutMkDir(srcItemID);
                string contentDstDir = FileLayout.GetAttachedDirectoryNameWithoutMkDir(dstItemID);
                string contentBakDir = FileLayout.GetAttachedDirectoryNameForBackupWithoutMkDir(dstItemID);

                // キャッシュ関連のファイル
                string cacheSrcDir = FileLayout.GetResizeCacheDirectoryNameWithoutMkDir(srcItemID);
                string cacheDstDir = FileLayout.GetResizeCacheDirectoryNameWithoutMkDir(dstItemID);
                string cacheBakDir = FileLayout.GetResizeCacheDirectoryNameForBackupWithoutMkDir(dstItemID);

                // The backup is cleared only when a source of that kind exists. Otherwise the
                // destination and its backup are left alone.
                if (Directory.Exists(contentSrcDir)) {
                    srcContentExists = true;
                    removeDirectoryIfExist(contentBakDir);
                }
                if (Directory.Exists(cacheSrcDir)) {
                    srcCacheExists = true;
                    removeDirectoryIfExist(cacheBakDir);
                }

                if (srcContentExists) {
                    if (Directory.Exists(contentDstDir)) {
                        AlternativeDirectory.Move(contentDstDir, contentBakDir);
                    }
                    // Here the source directory itself is renamed, so afterwards the source item
                    // no longer has a directory of this kind.
                    AlternativeDirectory.Move(contentSrcDir, contentDstDir);
                }
                if (srcCacheExists) {
                    if (Directory.Exists(cacheDstDir)) {
                        AlternativeDirectory.Move(cacheDstDir, cacheBakDir);
                    }
                    AlternativeDirectory.Move(cacheSrcDir, cacheDstDir);
                }
            }
        }

        /// <summary>
        /// あるアイテムのコンテンツを削除する
        /// </summary>
        /// <param name="itemID">削除対象のアイテム</param>
        public static void RemoveAttachedFiles(ItemID itemID)
        {
            // Deletes all four directories of the item, live and backup for both content and
            // cache. Missing ones are skipped.
            lock (typeof(ItemFileManager)) {
                removeDirectoryIfExist(FileLayout.GetAttachedDirectoryNameWithoutMkDir(itemID));
                removeDirectoryIfExist(FileLayout.GetAttachedDirectoryNameForBackupWithoutMkDir(itemID));
                removeDirectoryIfExist(FileLayout.GetResizeCacheDirectoryNameWithoutMkDir(itemID));
                removeDirectoryIfExist(FileLayout.GetResizeCacheDirectoryNameForBackupWithoutMkDir(itemID));
            }
        }
    }
}
