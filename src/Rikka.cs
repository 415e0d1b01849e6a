/*
 * Finds Chrome or Edge, writes the game page embedded in the assembly as resource "game" to a
 * working folder, and opens its file URL in the browser. Main runs FindBrowser, then ExtractGame,
 * then builds one command line. In normal mode it returns right after launch. With the single
 * argument --test it waits for a headless screenshot and returns 0 on success, 1 on an exception,
 * 2 on timeout and 3 on a failed check.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

static class Rikka {
 static string FindBrowser() {
  var dirs = new[] { Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86, Environment.SpecialFolder.LocalApplicationData };
  var files = new[] { @"Google\Chrome\Application\chrome.exe", @"Microsoft\Edge\Application\msedge.exe" };
  // Folders are tried in order, and Chrome before Edge within each folder, so the first existing
  // file wins.
  foreach (var dir in dirs) {
   var root = Environment.GetFolderPath(dir);
   if (String.IsNullOrEmpty(root)) continue;
   foreach (var file in files) {
    var path = Path.Combine(root, file);
    if (File.Exists(path)) return path;
   }
  }
  throw new FileNotFoundException("Для игры нужен Google Chrome или Microsoft Edge.");
 }
 static string ExtractGame(string root) {
  byte[] bytes;
  using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("game"))
  using (MemoryStream m = new MemoryStream()) {
   if (s == null) throw new InvalidDataException("В сборке отсутствует файл игры.");
   s.CopyTo(m);
   bytes = m.ToArray();
  }
  string hash;
  using (var sha = System.Security.Cryptography.SHA256.Create())
   hash = BitConverter.ToString(sha.ComputeHash(bytes), 0, 8).Replace("-", "");
  string path = Path.Combine(root, "Rikka-" + hash + ".html");
  File.WriteAllBytes(path, bytes);
  return new Uri(path).AbsoluteUri;
 }
 [STAThread]
 static int Main(string[] args) {
  bool test = args.Length == 1 && args[0] == "--test";
  try {
   string browser = FindBrowser();
   string baseDir = test ? Environment.CurrentDirectory : Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
   string work = Path.Combine(baseDir, "RikkaGame");
   Directory.CreateDirectory(work);
   string url = ExtractGame(work);
   string profile = Path.Combine(work, "Profile");
   string png = Path.Combine(work, "Test.png");
   string mode = "--no-first-run --no-default-browser-check --window-size=960,800 --user-data-dir=\"" + profile + "\" "
    + (test
     ? "--headless=new --enable-unsafe-swiftshader --virtual-time-budget=600 --screenshot=\"" + png + "\" \"" + url + "\""
     : "--app=\"" + url + "\"");
   var start = new ProcessStartInfo(browser, mode) { UseShellExecute = false, CreateNoWindow = true };
   // The start time is kept so a screenshot left over from an earlier run fails the check below.
   DateTime t = DateTime.UtcNow;
   using (var p = Process.Start(start)) {
    if (test) {
     if (!p.WaitForExit(30000)) { p.Kill(); return 2; }
     File.WriteAllText(Path.Combine(work, "code.txt"), p.ExitCode.ToString());
     var info = new FileInfo(png);
     // The test passes only if the browser exited with 0 and the screenshot exists, is non-empty
     // and was written at or after launch.
     return p.ExitCode == 0 && info.Exists && info.Length > 0 && info.LastWriteTimeUtc >= t ? 0 : 3;
    }
   }
   return 0;
  } catch (Exception ex) {
   // In test mode an error is reported only through exit code 1, with no dialog.
   if (!test) MessageBox.Show(ex.Message, "Рикка", MessageBoxButtons.OK, MessageBoxIcon.Error);
   return 1;
  }
 }
}
