/*
 * Installs a signed update of a client executable. The update folder must sit under the per-user
 * updates directory and have no reparse points on its path. An RSA signature over a JSON payload
 * is verified, and the payload's size and SHA-256 are then checked against the candidate file.
 * After two given processes exit, the file is copied beside the installed one, rechecked, swapped
 * in with a backup, given a desktop shortcut and started.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.Windows.Forms;
class UpdateInstaller {
 const string PublicKey = "<RSAKeyValue><Modulus>9GH6hwDrcYRmpzi/YVXw5GMxPaK3lq/vxFHsELtk9+dpgDeyZGQHF+JTST8ysimRhAJIDSz9GO1IPzddpim2pc344OeK5h/TqW260CoIOVL+QxdMZGH8RlWSH+Xa5zP2CwAhiJ6ERhhyjI3fk/6zukocL8xrypDEeyvgfW7y75PKUP7u+H3vTvsiQKAHY5TeaOXfnN/7tdA96SDqwFa0lxJyXkM8AigPLOrH7VOX40bgm4D0XP4BfkjpQ1pyuyiw/tBLYYBlEXFSTWjMAj/orZ4EYt2UyzG6cKnobNne3J1c+23H2id6/UVyIy+WQNdG0ucqrhI0fgBkflYKOpyEQWd7aCYRdoZSgoq9FbLqVi6M7svlpVuyMC2F20MpCN0JTNCuKMsjGWBtEopUo3lsjFfpQkaN+vo6uHveXOPxUKEmUKUPcwQdHjPR/dR2mhRYQIOT2rYZRiFL2sB47ar008h1RpkO+nV4v426npRq7sSo/G2FWcSHTKqnI4XoQsKl</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
 /// <summary>
 /// Produces lowercase hex without dashes, e.g. bytes AB 01 give "ab01", so it compares ordinally
 /// with the manifest hash.
 /// </summary>
 static string Hash(string path){using(var f=File.OpenRead(path))using(var s=SHA256.Create())return BitConverter.ToString(s.ComputeHash(f)).Replace("-","").ToLowerInvariant();}
 /// <summary>
 /// Checks the full path and every ancestor up to the root, skipping parts that do not exist yet.
 /// </summary>
 static void NoLinks(string path){string p=Path.GetFullPath(path);while(p!=null){if((Directory.Exists(p)||File.Exists(p))&&(File.GetAttributes(p)&FileAttributes.ReparsePoint)!=0)throw new IOException("Linked update path refused");p=Path.GetDirectoryName(p);}}
 /// <summary>
 /// An unknown or exited id throws ArgumentException and counts as already closed; otherwise this
 /// waits at most two minutes.
 /// </summary>
 static void Wait(string pid){Process p;try{p=Process.GetProcessById(int.Parse(pid));}catch(ArgumentException){return;}using(p) if(!p.WaitForExit(120000))throw new IOException("Application still running. Update cancelled.");}
 [STAThread] static void Main(string[] args){
  // Declared outside the try so the catch can roll back.
  string target=null,previous=null;bool replaced=false;
  try{
   // Expects the update folder, then two process ids.
   if(args.Length!=3)throw new Exception("Invalid update request");
   string local=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"LanriVoEGS");
   string src=Path.GetFullPath(args[0]);
   // The appended separator stops a sibling such as "updates-old" from passing the prefix check.
   if(!src.StartsWith(Path.Combine(local,"updates")+Path.DirectorySeparatorChar,StringComparison.OrdinalIgnoreCase))throw new Exception("Invalid update folder");
   NoLinks(src);
   var js=new JavaScriptSerializer();
   var release=js.Deserialize<System.Collections.Generic.Dictionary<string,object>>(File.ReadAllText(Path.Combine(src,"release.json")));
   byte[] payload=Convert.FromBase64String((string)release["payload"]),signature=Convert.FromBase64String((string)release["signature"]);
   // The signature is checked on the raw bytes before they are parsed.
   using(var rsa=new RSACryptoServiceProvider()){rsa.PersistKeyInCsp=false;rsa.FromXmlString(PublicKey);if(!rsa.VerifyData(payload,CryptoConfig.MapNameToOID("SHA256"),signature))throw new Exception("Update signature invalid");}
   var manifest=js.Deserialize<System.Collections.Generic.Dictionary<string,object>>(System.Text.Encoding.UTF8.GetString(payload));
   string candidate=Path.Combine(src,"client.exe");
   // Size is compared first, so hashing is skipped on a length mismatch.
   if(new FileInfo(candidate).Length!=Convert.ToInt64(manifest["size"])||Hash(candidate)!=(string)manifest["sha256"])throw new Exception("Update file verification failed");
   Wait(args[1]);Wait(args[2]);
   string dir=Path.Combine(local,"installed");NoLinks(dir);Directory.CreateDirectory(dir);
   target=Path.Combine(dir,"LanriVo EGS.exe");previous=target+".previous";NoLinks(target);NoLinks(previous);
   string tmp=target+".new";NoLinks(tmp);File.Copy(candidate,tmp,true);
   if(Hash(tmp)!=(string)manifest["sha256"])throw new Exception("Copied update verification failed");
   // Set only after the swap, so earlier failures never touch the installed file.
   if(File.Exists(target))File.Replace(tmp,target,previous);else File.Move(tmp,target);replaced=true;
   // A shortcut failure is only reported and does not cancel the launch.
   try{
    var shellType=Type.GetTypeFromProgID("WScript.Shell");
    dynamic shell=Activator.CreateInstance(shellType);
    dynamic sc=shell.CreateShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),"LanriVo EGS Online.lnk"));
    sc.TargetPath=target;sc.WorkingDirectory=dir;sc.Save();
   }catch(Exception){MessageBox.Show("Update installed at "+target+". Desktop shortcut could not be created.");}
   Process.Start(new ProcessStartInfo(target){UseShellExecute=true});
  }catch(Exception ex){
   // Restore errors are swallowed so the message still appears.
   if(replaced&&previous!=null&&File.Exists(previous))try{File.Copy(previous,target,true);}catch(Exception){}
   MessageBox.Show("Update could not finish: "+ex.Message+"\nYour account data and logs were retained.","LanriVo update");
   Environment.ExitCode=1;
  }
 }
}
