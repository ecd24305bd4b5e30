/*
 * Static helpers that save a model's scene graph to a file. Save writes the graph through an
 * ObjectWriter into a newly created file. SaveFbx has the scene graph save into a randomly named
 * temporary folder, then copies the result to the target name. It also copies any BMP, PNG or JPG
 * files found in that folder next to the target, and finally deletes the folder with its contents.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia.SG
{
    /// <summary>
    /// シーングラフセーバークラス
    /// </summary>
    public class SGSaver
    {
        private SGSaver()
        { ;}

        /// <summary>
        /// SGファイルセーブ
        /// </summary>
        /// <param name="filename">ファイル名</param>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool Save(string filename, GbModel model)
        {
            // FileMode.Create truncates an existing file, and FileShare.None blocks other opens
            // during writing. Errors escape as exceptions, so a return always gives true.
            using (var fs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var W = new ObjectWriter(fs, 10))
            {
                model.sceneGraph.writeObject(W);
                W.close();
            }

            return (true);
        }

        /// <summary>
        /// SGファイルセーブ
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <returns>[bool]</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool SaveFbx(string filename, GbModel model)
        {
            //-------------------------
            // フォルダーを作成する
            //
            // Path.GetTempPath によって、
            // C:\Users\USER\AppData\Local\Temp
            // こんな感じの文字が取れる
            //-------------------------
            string tmp = System.IO.Path.GetTempPath();
            // ランダムなファイル名作れるのでそれを使う
            string dirname = System.IO.Path.GetRandomFileName();
            // TEMP + dir名
            string path = Path.Combine(tmp, dirname);

            // A second random name is used for the file inside the new folder, with .fbx appended.
            string randFile = System.IO.Path.GetRandomFileName();
            string outfilename = Path.Combine(path, randFile + ".fbx");
            // フォルダー作成
            System.IO.Directory.CreateDirectory(path);

            //-------------------------
            // fbx変換
            //-------------------------

            // ここにシーングラフのファイルフルパスを入れる
            bool rt = model.sceneGraph.save(outfilename);
            //-------------------------
            // ファイルコピー
            //-------------------------
            System.IO.File.Copy(outfilename, filename, true);
            string saveFold = System.IO.Path.GetDirectoryName(filename);

            string[] fileList = System.IO.Directory.GetFiles(path);
            for (int i = 0; i < fileList.Length; i++)
            {
                string curfile = fileList[i];
                string ext = Path.GetExtension(curfile).ToUpper();

                // The extension is upper-cased first, so lower-case and mixed-case forms also
                // match, and each copy overwrites a file of the same name.
                if (ext == ".BMP" || ext == ".PNG" || ext == ".JPG")
                {
                    string copyPath = Path.Combine(saveFold, Path.GetFileName(curfile));
                    System.IO.File.Copy(curfile, copyPath, true);
                }

                
            }
            //-------------------------
            // ファイル削除
            //-------------------------
            System.IO.Directory.Delete(path, true);

            // The copy and cleanup run whatever the scene graph's save returned; that result is
            // only passed back here.
            return rt;
        }
    }
}
