/*
 * Runs AutoCAD drag jigs as prompt helpers that return a PromptStatus and pass results back
 * through ref parameters. The table helpers build a preview at the origin and drag it with
 * InsertTalbeJig. On OK they build the table again at the dragged point and append it to the
 * current space in one transaction. ToJPPO, ToJPDO and ToJPAO turn a PromptPointOptions into jig
 * options; the translation, point and move-and-extend helpers drag other jigs and hand back the
 * typed keyword on Keyword. The file also holds a passphrase-based Rijndael string encryptor and a
 * console round-trip demo.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using System.Data;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace lorlaVik
{
    /// <summary>
    /// Static helpers; each call reads the active document's editor and the working database as
    /// they are at that moment.
    /// </summary>
    public class Jigs
    {
        /// <summary>
        /// Read once, when the class is first used, from the document active at that time; later
        /// changes to the UCS or to the active document are not reflected here.
        /// </summary>
        public static Matrix3d UCS = AcadApp.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;
        #region 表格jig
        /// <summary>
        /// Drags a preview table and, on OK, inserts a freshly built copy at the picked point. sort
        /// is passed to CreateTable by value, so this method leaves the caller's sort unchanged.
        /// retcontents is written by both CreateTable calls, and the caller sees the second call's
        /// value. On Keyword, kw receives the typed keyword. Any other status returns without
        /// adding anything to the drawing.
        /// </summary>
        public static PromptStatus InsertTableGetPoint(PromptPointOptions ppo, string contents, ref string retcontents, string header, ref int sort, ref string kw, double textsize, bool stt = true) // BimCollabortion影响色增加stt的bool
        {
            Database db = HostApplicationServices.WorkingDatabase;
            Editor ed = AcadApp.DocumentManager.MdiActiveDocument.Editor;
            // The preview is built at the origin because InsertTalbeJig shifts it by the drag
            // point; a different base point would offset the preview from the cursor.
            var dbs = JigUtils.CreateTable(new Point3d(0, 0, 0), contents, ref retcontents, header, sort, textsize, stt);
            InsertTalbeJig jig = new InsertTalbeJig(ToJPPO(ppo), dbs);
            PromptResult jigres = ed.Drag(jig); // 执行jig临时表格
            PromptStatus stat = jigres.Status;
            if (stat == PromptStatus.OK) // 继续?
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // CurrentSpaceId is the space the user is working in, so the table goes into
                    // model space or the active layout accordingly.
                    BlockTableRecord ms = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                    List<Field> fieldls = new List<Field>();
                    // Building the table again, instead of moving the preview objects, gives
                    // entities whose geometry already sits at the picked point; the preview
                    // objects themselves are not appended.
                    dbs = JigUtils.CreateTable(jig.DragPoint, contents, ref retcontents, header, sort, textsize, stt);
                    // Each element is cast to Entity before AppendEntity, so CreateTable is
                    // expected to return only entities.
                    foreach (DBObject obj in dbs)
                    {
                        Entity en = obj as Entity;
                        ms.AppendEntity(en);
                        tr.AddNewlyCreatedDBObject(en, true);
                    }
                    // Without Commit, disposing the transaction would roll back the appended
                    // entities.
                    tr.Commit();
                }
                return stat;
            }
            //判断关键字
            else if (stat == PromptStatus.Keyword) // 关键字情况
            {
                // StringResult holds the keyword's global name as matched by the editor; the
                // caller uses it to pick the next step.
                kw = jigres.StringResult;
                return stat;
            }
            return stat;
        }

        /// <summary>
        /// Same flow as the overload above, but the table is built from header, title and KeyPath,
        /// with no returned contents or sort. The preview and the committed copy come from two
        /// CreateTable calls with identical arguments apart from the base point.
        /// </summary>
        public static PromptStatus InsertTableGetPoint(PromptPointOptions ppo, string contents, string header, string title, ref string kw, string KeyPath, bool stt = true) // stt自定义颜色
        {
            Database db = HostApplicationServices.WorkingDatabase;
            Editor ed = AcadApp.DocumentManager.MdiActiveDocument.Editor;
            var dbs = JigUtils.CreateTable(new Point3d(0, 0, 0), contents, header, title, KeyPath, stt);
            InsertTalbeJig jig = new InsertTalbeJig(ToJPPO(ppo), dbs);
            PromptResult jigres = ed.Drag(jig); // 执行jig临时表格
            PromptStatus stat = jigres.Status;
            if (stat == PromptStatus.OK) // 继续?
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTableRecord ms = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                    List<Field> fieldls = new List<Field>();
                    dbs = JigUtils.CreateTable(jig.DragPoint, contents, header, title, KeyPath, stt);
                    foreach (DBObject obj in dbs)
                    {
                        Entity en = obj as Entity;
                        ms.AppendEntity(en);
                        tr.AddNewlyCreatedDBObject(en, true);
                    }
                    tr.Commit();
                }
                return stat;
            }
            //判断关键字
            else if (stat == PromptStatus.Keyword) // 关键字情况
            {
                kw = jigres.StringResult;
                return stat;
            }
            return stat;
        }

        /// <summary>
        /// Like the table overloads, but CreateRealTable returns a single table. It is wrapped in a
        /// one-item collection only so InsertTalbeJig can draw it. The committed table is a second
        /// instance built at DragPoint and appended directly.
        /// </summary>
        public static PromptStatus InsertRealTableGetPoint(PromptPointOptions ppo, string contents, string header, string title, ref string kw, string KeyPath, bool stt = true) // stt自定义颜色
        {
            Database db = HostApplicationServices.WorkingDatabase;
            Editor ed = AcadApp.DocumentManager.MdiActiveDocument.Editor;
            var table = JigUtils.CreateRealTable(new Point3d(0, 0, 0), contents, header, title, KeyPath, stt);
            var dbs = new DBObjectCollection { table };
            InsertTalbeJig jig = new InsertTalbeJig(ToJPPO(ppo), dbs);
            PromptResult jigres = ed.Drag(jig); // 执行jig临时表格
            PromptStatus stat = jigres.Status;
            if (stat == PromptStatus.OK) // 继续?
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTableRecord ms = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                    table = JigUtils.CreateRealTable(jig.DragPoint, contents, header, title, KeyPath, stt);
                    ms.AppendEntity(table);
                    tr.AddNewlyCreatedDBObject(table, true);
                    tr.Commit();
                }
                return stat;
            }
            //判断关键字
            else if (stat == PromptStatus.Keyword) // 关键字情况
            {
                kw = jigres.StringResult;
                return stat;
            }
            return stat;
        }
        #endregion 表格jig
        /// <summary>
        /// Copies the message, the keywords (global, local and display names), the
        /// keyword-in-message flag and the default keyword. It also copies the rubber-band base
        /// point when the source uses one. The keyword settings are copied only when at least one
        /// keyword exists.
        /// </summary>
        public static JigPromptPointOptions ToJPPO(PromptPointOptions ppo)
        {
            JigPromptPointOptions jppo = new JigPromptPointOptions(ppo.Message);
            //增加关键字
            if (ppo.Keywords.Count > 0)
            {
                foreach (Keyword kw in ppo.Keywords)
                    jppo.Keywords.Add(kw.GlobalName, kw.LocalName, kw.DisplayName);
                jppo.AppendKeywordsToMessage = ppo.AppendKeywordsToMessage;
                // The default is copied only when set, so the jig options keep their own default
                // otherwise.
                if (ppo.Keywords.Default != null)
                    jppo.Keywords.Default = ppo.Keywords.Default;
            }
            // The rubber-band cursor draws a line from the copied base point to the cursor during
            // the drag.
            if (ppo.UseBasePoint)
            {
                jppo.Cursor = CursorType.RubberBand;
                jppo.BasePoint = ppo.BasePoint;
                jppo.UseBasePoint = true;
            }
            // With AllowNone, the controls are replaced by 3D input plus empty Enter; without it,
            // the jig options keep their default controls.
            if (ppo.AllowNone)
                jppo.UserInputControls = UserInputControls.Accept3dCoordinates | UserInputControls.NullResponseAccepted;
            return jppo;
        }
        /// <summary>
        /// Converts a point prompt's options to distance options in the same way as ToJPPO. Unlike
        /// ToJPPO, it adds Accept3dCoordinates in every case. With AllowNone the result is exactly
        /// NullResponseAccepted plus 3D input; without it, 3D input is added to the defaults.
        /// </summary>
        public static JigPromptDistanceOptions ToJPDO(PromptPointOptions ppo)
        {
            JigPromptDistanceOptions JPDO = new JigPromptDistanceOptions(ppo.Message);
            //增加关键字
            if (ppo.Keywords.Count > 0)
            {
                foreach (Keyword kw in ppo.Keywords)
                    JPDO.Keywords.Add(kw.GlobalName, kw.LocalName, kw.DisplayName);
                JPDO.AppendKeywordsToMessage = ppo.AppendKeywordsToMessage;
                if (ppo.Keywords.Default != null)
                    JPDO.Keywords.Default = ppo.Keywords.Default;
            }
            if (ppo.UseBasePoint)
            {
                JPDO.Cursor = CursorType.RubberBand;
                JPDO.BasePoint = ppo.BasePoint;
                JPDO.UseBasePoint = true;
            }
            // This assignment replaces the default flags; the OR on the next line then adds 3D
            // input in both branches.
            if (ppo.AllowNone)
                JPDO.UserInputControls = UserInputControls.NullResponseAccepted;
            JPDO.UserInputControls |= UserInputControls.Accept3dCoordinates;
            return JPDO;
        }

        /// <summary>
        /// The same conversion as ToJPDO, but for angle prompts: the same keyword copy, the rubber
        /// band from the copied base point and 3D input in every case.
        /// </summary>
        public static JigPromptAngleOptions ToJPAO(PromptPointOptions ppo)
        {
            JigPromptAngleOptions JPAO = new JigPromptAngleOptions(ppo.Message);
            //增加关键字
            if (ppo.Keywords.Count > 0)
            {
                foreach (Keyword kw in ppo.Keywords)
                    JPAO.Keywords.Add(kw.GlobalName, kw.LocalName, kw.DisplayName);
                JPAO.AppendKeywordsToMessage = ppo.AppendKeywordsToMessage;
                if (ppo.Keywords.Default != null)
                    JPAO.Keywords.Default = ppo.Keywords.Default;
            }
            if (ppo.UseBasePoint)
            {
                JPAO.Cursor = CursorType.RubberBand;
                JPAO.BasePoint = ppo.BasePoint;
                JPAO.UseBasePoint = true;
            }
            if (ppo.AllowNone)
                JPAO.UserInputControls = UserInputControls.NullResponseAccepted;
            JPAO.UserInputControls |= UserInputControls.Accept3dCoordinates;
            return JPAO;
        }
        /// <summary>
        /// Turns the ids into a DBObjectCollection through SS.Clone and hands off to the
        /// keyword-string overload. basePoint and retkword are passed by reference, so the caller
        /// sees that overload's updates.
        /// </summary>
        public static PromptStatus JigTranslation(ObjectIdCollection source, ref Point3d basePoint, string kword, ref string retkword, string mes = "") // 接受ObjectIdCollection的pngl
        {
            return JigTranslation(SS.Clone(source),ref basePoint,kword,ref retkword,mes);
        }
        /// <summary>
        /// Drags the entities with CopyJig, using options from ToJPPO and the incoming basePoint
        /// rather than ppo.BasePoint. On OK, basePoint is replaced by its image under
        /// jig.Transform; for example, a transform that displaced by (10,5,0) would turn (0,0,0)
        /// into (10,5,0). On Keyword, retkword gets the keyword and basePoint is untouched.
        /// </summary>
        public static PromptStatus JigTranslation(DBObjectCollection source,ref Point3d basePoint, Autodesk.AutoCAD.EditorInput.PromptPointOptions ppo, ref string retkword)
        {
            var doc = AcadApp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // The as cast turns non-Entity elements into null entries; the array keeps the
            // source's length and order.
            Entity[] array = new Entity[source.Count];
            for (int i = 0; i < source.Count; i++)
            {
                array[i] = source[i] as Entity;
            }
            CopyJig jig = new CopyJig(array, basePoint, ToJPPO(ppo));
            PromptResult pr = ed.Drag(jig);
            PromptStatus stat = pr.Status;
            if (pr.Status == PromptStatus.OK) // 已经接受了不允许更改，应该明确接受和退出命令两种情况
            {
                basePoint = basePoint.TransformBy(jig.Transform);
                return stat;
            }
            else if (pr.Status == PromptStatus.Keyword)
            {
                retkword = pr.StringResult;
            }
            return stat;
        }
        /// <summary>
        /// Builds its own point options instead of converting a PromptPointOptions. The rubber band
        /// runs from basePoint, 3D input and empty Enter are accepted, and the results come back
        /// exactly as in the overload above.
        /// </summary>
        public static PromptStatus JigTranslation(DBObjectCollection source, ref Point3d basePoint, string kword, ref string retkword, string mes = "")
        {
            var doc = AcadApp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            Entity[] array = new Entity[source.Count];
            for (int i = 0; i < source.Count; i++)
            {
                array[i] = source[i] as Entity;
            }
            PromptStatus stat = PromptStatus.None;
            // An empty mes falls back to the built-in prompt text.
            JigPromptPointOptions jigopts = new JigPromptPointOptions(mes != "" ? mes : "\nSpecify a point");
            jigopts.BasePoint = basePoint; jigopts.UseBasePoint = true;
            jigopts.Cursor = CursorType.RubberBand;
            jigopts.UserInputControls = UserInputControls.Accept3dCoordinates | UserInputControls.NullResponseAccepted;
            // kword is split on single spaces, so "Copy Exit" adds the keywords Copy and Exit. A
            // null kword would reach Split, so callers pass an empty string when they want no
            // keywords.
            if (kword != "")
            {
                string[] kws = kword.Split(' ');
                foreach (var item in kws)
                    jigopts.Keywords.Add(item);
                jigopts.AppendKeywordsToMessage = true;
            }
            CopyJig jig = new CopyJig(array, basePoint, jigopts);
            PromptResult pr = ed.Drag(jig);
            stat = pr.Status;
            if (pr.Status == PromptStatus.OK) // 已经接受了不允许更改，应该明确接受和退出命令两种情况
            {
                // Unlike the options overload, this branch falls through to the single return
                // below, with the same result.
                basePoint = basePoint.TransformBy(jig.Transform);
            }
            else if (pr.Status == PromptStatus.Keyword)
            {
                retkword = pr.StringResult;
            }
            return stat;
        }


        /// <summary>
        /// Wraps the single object in a one-item collection and calls the collection overload.
        /// </summary>
        public static PromptStatus JigGetPoint(DBObject jigdb, PromptPointOptions ppo, ref Point3d out_bspt, ref string stringresult)
        {
            DBObjectCollection jigdbs = new DBObjectCollection();
            jigdbs.Add(jigdb);
            return JigGetPoint(jigdbs, ppo, ref out_bspt, ref stringresult);
        }
        /// <summary>
        /// Builds the jig options by hand instead of through ToJPPO. The keywords are copied but
        /// the default keyword is not, and 3D input is accepted in every case. The JigGetPoint jig
        /// receives ppo.BasePoint even when UseBasePoint is false. On OK, out_bspt gets
        /// jig.dragPoint passed through Coords.ToUCS. On Keyword, stringresult gets the keyword.
        /// Otherwise both keep their incoming values.
        /// </summary>
        public static PromptStatus JigGetPoint(DBObjectCollection jigdbs, PromptPointOptions ppo, ref Point3d out_bspt, ref string stringresult)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            Editor ed = AcadApp.DocumentManager.MdiActiveDocument.Editor;
            PromptStatus stat = PromptStatus.None;
            // The drag runs inside a transaction that is committed on every status this method
            // returns.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                JigPromptPointOptions jppo = new JigPromptPointOptions(ppo.Message);
                if (ppo.Keywords.Count > 0)
                {
                    foreach (Keyword kw in ppo.Keywords)
                        jppo.Keywords.Add(kw.GlobalName, kw.LocalName, kw.DisplayName);
                    jppo.AppendKeywordsToMessage = ppo.AppendKeywordsToMessage;
                }
                if (ppo.UseBasePoint)
                {
                    jppo.Cursor = CursorType.RubberBand;
                    jppo.BasePoint = ppo.BasePoint;
                    jppo.UseBasePoint = true;
                }
                // Set first and then OR-ed, so 3D input stays on whether or not AllowNone adds the
                // empty-Enter response.
                jppo.UserInputControls = UserInputControls.Accept3dCoordinates;
                if (ppo.AllowNone)
                {
                    jppo.UserInputControls |= UserInputControls.NullResponseAccepted;
                }
                JigGetPoint jig = new JigGetPoint(jigdbs, ppo.BasePoint, jppo);
                PromptResult ppr = AcadApp.DocumentManager.MdiActiveDocument.Editor.Drag(jig);
                stat = ppr.Status;
                //判断选点
                if (stat == PromptStatus.OK) // 正确点击的情况
                {
                    out_bspt = Coords.ToUCS(jig.dragPoint);
                }
                else if (stat == PromptStatus.Keyword) // 关键字情况
                {
                    stringresult = ppr.StringResult;
                }
                tr.Commit();
            }
            return stat;
        }

        /// <summary>
        /// Drags MoveAndExtendJig from out_bspt. On OK it clones inc_ent as a Line and calls
        /// Ents.MoveAndExtend with the vector from out_bspt to the dragged point, against Bound_ent
        /// as a Curve. On success, out_bspt becomes the clone's midpoint through Coords.ToUCS. On
        /// failure the method returns Error and out_bspt is unchanged. On Keyword, retkword
        /// receives the keyword.
        /// </summary>
        public static PromptStatus MoveAndExtendGetPoint(Entity Bound_ent, Entity inc_ent, ref Point3d out_bspt, string kword, ref string retkword)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            Editor ed = AcadApp.DocumentManager.MdiActiveDocument.Editor;
            PromptStatus stat = PromptStatus.None;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                JigPromptPointOptions jigopts = new JigPromptPointOptions("\nSpecify point on side to offset");
                if (kword != "")
                {
                    Vars.AddKword(kword, jigopts.Keywords, false);
                    jigopts.AppendKeywordsToMessage = true;
                }
                // out_bspt is both the rubber-band origin and the start of the move vector
                // computed after the drag, so it must hold the starting point when the method is
                // called.
                jigopts.BasePoint = out_bspt;
                jigopts.UseBasePoint = true;
                jigopts.Cursor = CursorType.RubberBand;
                jigopts.UserInputControls = UserInputControls.Accept3dCoordinates;
                jigopts.UserInputControls |= UserInputControls.NullResponseAccepted;

                MoveAndExtendJig jig = new MoveAndExtendJig(Bound_ent, inc_ent, out_bspt, jigopts); // 删除掉jigopts.UserInputControls = UserInputControls.NullResponseAccepted;会报错空？：AutoCAD maintain an object contained in an invalid database
                var dr = AcadApp.DocumentManager.MdiActiveDocument.Editor.Drag(jig);
                stat = dr.Status;
                if (stat == PromptStatus.OK) // 正确点击的情况
                {
                    // The clone is changed instead of inc_ent, so the caller's entity keeps its
                    // geometry; the clone is not added to the database.
                    Line line = inc_ent.Clone() as Line;
                    // For example, with out_bspt at (0,0,0) and the drag ending at (0,5,0), the
                    // vector passed is (0,5,0).
                    if (Ents.MoveAndExtend(line, Bound_ent as Curve, out_bspt.GetVectorTo(jig.dragPoint), Intersect.ExtendThis))
                    {
                        out_bspt = Coords.ToUCS(Coords.MidPoint(line.StartPoint, line.EndPoint));
                        return stat;
                    }
                    else
                    {
                        // Error tells the caller that a point was picked but the move-and-extend
                        // step did not succeed.
                        return PromptStatus.Error;
                    }
                }
                else if (stat == PromptStatus.Keyword) // 关键字情况
                {
                    retkword = dr.StringResult;
                }
                tr.Commit();
            }
            return stat;
        }
    }
    #region INhLib
    /// <summary>
    /// Encrypts and decrypts strings with Rijndael in CBC mode. A 256-bit key is derived from the
    /// passphrase by PasswordDeriveBytes, using the salt, hash name and iteration count held in
    /// these fields, together with the IV field. Encrypt and Decrypt read the same fields, so
    /// changing any of them makes earlier ciphertext impossible to decrypt.
    /// </summary>
    public class lhSecurity
    {

        private static string saltValue = "s@1tValue";
        private static string hashAlgorithm = "SHA1"; // can be "MD5"
        private static int passwordIterations = 2; // can be any number
        private static string initVector = "@1B2c3D4e5F6g7H8";// must be 16 bytes
        /// <summary>
        /// keySize / 8 is the number of key bytes requested: 256 / 8 = 32; 192 gives 24 and 128
        /// gives 16.
        /// </summary>
        private static int keySize = 256;  // can be 192 or 128

        /// <summary>
        /// Takes the plaintext as UTF-8, encrypts it through a CryptoStream into memory and returns
        /// Base64 text. With the default PKCS7 padding, 13 input bytes become 16 cipher bytes,
        /// giving a 24-character string; exactly 16 input bytes become 32 cipher bytes.
        /// </summary>
        public static string Encrypt(string plainText, string passPhrase)
        {
            byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            // 配置密钥生成，传入密码session、盐值s@1tValue，将hash算法修改为"SHA1" 而不是"MD5" 
            System.Security.Cryptography.PasswordDeriveBytes password = new System.Security.Cryptography.PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);
            // 将密钥修改为 256位
            byte[] keyBytes = password.GetBytes(keySize / 8);
            // 根据AES算法生成对称算法
            System.Security.Cryptography.RijndaelManaged symmetricKey = new System.Security.Cryptography.RijndaelManaged();
            // cipher mode （CBC）底层有写滤镜
            symmetricKey.Mode = System.Security.Cryptography.CipherMode.CBC;
            // 生成针对AES的加密器对象，传入AES的对称密钥(传入16位@1B2c3D4e5F6g7H8)
            System.Security.Cryptography.ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);
            // 创建memory流、crypto流，crypto流传入memory流、encry对称加密器、write模式
            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, encryptor, System.Security.Cryptography.CryptoStreamMode.Write);
            // 将明文写入流，传入明文，初始位0，长度
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            // 提交
            cryptoStream.FlushFinalBlock();
            // 将cypto流和memory流转化成内存中的流，并转化为byte数组赋值给字节集encrypted变量
            byte[] cipherTextBytes = memoryStream.ToArray();
            // 关闭，省的占用内存
            memoryStream.Close();
            cryptoStream.Close();
            // 将内存中的字节集，编译成可读的密文文本
            string cipherText = System.Convert.ToBase64String(cipherTextBytes);
            // Return encrypted string.
            return cipherText;
        }

        /// <summary>
        /// Reverses Encrypt: it decodes the Base64, derives the same key and IV, and reads through
        /// a decrypting CryptoStream. A buffer as long as the ciphertext is enough, because padding
        /// only adds bytes. decryptedByteCount trims the buffer to the bytes actually read before
        /// UTF-8 decoding. Text that is not valid Base64 fails in FromBase64String with a
        /// FormatException.
        /// </summary>
        public static string Decrypt(string cipherText, string passPhrase)
        {
            byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);
            byte[] cipherTextBytes = System.Convert.FromBase64String(cipherText);
            // 配置密钥生成，传入密码session、盐值s@1tValue，将hash算法修改为"SHA1" 而不是"MD5" 
            System.Security.Cryptography.PasswordDeriveBytes password = new System.Security.Cryptography.PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);
            // 将密钥修改为 256位
            byte[] keyBytes = password.GetBytes(keySize / 8);
            // 根据AES算法生成对称算法
            System.Security.Cryptography.RijndaelManaged symmetricKey = new System.Security.Cryptography.RijndaelManaged();
            // cipher mode （CBC）底层有写滤镜
            symmetricKey.Mode = System.Security.Cryptography.CipherMode.CBC;
            // 生成针对AES的加密器对象，传入AES的对称密钥(传入16位@1B2c3D4e5F6g7H8)
            System.Security.Cryptography.ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);
            // 将字节转化成内存流
            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(cipherTextBytes);
            // 创建一个消息流，传进来：内存流--加密器--代表读的模式
            System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, decryptor, System.Security.Cryptography.CryptoStreamMode.Read);
            // 创建和密文字节集一样长度的字节集，因为下一步要将密文消息流读到字节集
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];
            // 将密文消息流读到字节集，传入，消息内容，始自0字节，长度读到的字节集为明文长度
            int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            // 关闭，省的占用内存
            memoryStream.Close();
            cryptoStream.Close();
            // 将字节集以UTF8格式编码为明文文本
            string plainText = System.Text.Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
            // Return decrypted string.
            return plainText;
        }
    }

    /// <summary>
    /// Console round trip: it encrypts a sample string, prints the ciphertext, then decrypts it
    /// with the same passphrase and prints the result, which should match the first line.
    /// </summary>
    public class RijndaelSimpleTest
    {
        /// <summary>
        /// Decrypt must receive the same passphrase as Encrypt; a different one derives a different
        /// key.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Declare plain text string here.
            string plainText = "Hello, World!";
            // Define secret passphrase here. The longer the better.
            string passPhrase = "Pas5pr@se";
            // Display original text.
            Console.WriteLine(String.Format("Plaintext : {0}", plainText));
            // Encrypt text
            string cryptedText = lhSecurity.Encrypt(plainText, passPhrase);
            // Display the encrypted cipher text
            Console.WriteLine(String.Format("Encrypted : {0}", cryptedText));
            // Decrypt the same and print to console for testing.
            plainText = lhSecurity.Decrypt(cryptedText, passPhrase);
            // Display decrypted text.
            Console.WriteLine(String.Format("Decrypted : {0}", plainText));
        }
    }
    #endregion INhLib
}
