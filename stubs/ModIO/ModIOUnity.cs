// Stand-in for mod.io Unity plugin (ModIO): a plain local replacement, no network; one local user, mods in folders under persistentDataPath/modio.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace ModIO
{
    public struct Result
    {
        public uint code;
        public string message;

        public bool Succeeded() => code == 0;
        /// <summary>
        /// Always false here: with nothing run remotely, no operation can be cancelled.
        /// </summary>
        public bool IsCancelled() => false;

        internal static Result Ok => new Result { code = 0, message = "" };
        internal static Result Error(string message) => new Result { code = 1, message = message };

        public override string ToString() => Succeeded() ? "Success" : "Error: " + message;
    }

    public class ResultAnd<T>
    {
        public Result result;
        public T value;
    }

    public struct ModId
    {
        public long id;
        public ModId(long id) { this.id = id; }
        public override string ToString() => id.ToString();
    }

    public class CreationToken { }

    public class ModProfileDetails
    {
        public ModId? modId;
        public string name;
        public string summary;
        public string description;
        public Texture2D logo;
    }

    public class ModfileDetails
    {
        public ModId? modId;
        public string directory;
        public string changelog;
        public string version;
    }

    public struct UserInstalledMod
    {
        public string directory;
    }

    public static class ModIOUnity
    {
        static string s_User;

        internal static string Root => Path.Combine(Application.persistentDataPath, "modio");
        internal static string InstalledFolder => Path.Combine(Root, "installed");
        internal static string UploadsFolder => Path.Combine(Root, "uploads");
        internal static string ProfilesFolder => Path.Combine(Root, "profiles");

        public static bool IsInitialized() => s_User != null;

        public static Result InitializeForUser(string userProfileIdentifier)
        {
            if (string.IsNullOrEmpty(userProfileIdentifier)) return Result.Error("empty user profile identifier");
            s_User = userProfileIdentifier;
            return Result.Ok;
        }

        // Signed in as the one local user once initialized.
        public static void IsAuthenticated(Action<Result> callback)
        {
            callback?.Invoke(IsInitialized() ? Result.Ok : Result.Error("mod.io is not initialized"));
        }

        // Each subfolder of persistentDataPath/modio/installed/ is one installed mod.
        public static UserInstalledMod[] GetInstalledModsForUser(out Result result, bool includeDisabledMods = false)
        {
            if (!IsInitialized())
            {
                result = Result.Error("mod.io is not initialized");
                return null;
            }
            result = Result.Ok;
            if (!Directory.Exists(InstalledFolder)) return new UserInstalledMod[0];
            return Directory.GetDirectories(InstalledFolder).OrderBy(d => d, StringComparer.Ordinal)
                .Select(d => new UserInstalledMod { directory = d }).ToArray();
        }

        public static CreationToken GenerateCreationToken() => new CreationToken();

        internal static long NextModId()
        {
            long max = 0;
            foreach (var folder in new[] { InstalledFolder, UploadsFolder, ProfilesFolder })
            {
                if (!Directory.Exists(folder)) continue;
                foreach (var entry in Directory.EnumerateFileSystemEntries(folder))
                    if (long.TryParse(Path.GetFileNameWithoutExtension(entry), out long id) && id > max) max = id;
            }
            return max + 1;
        }
    }

    public static class ModIOUnityAsync
    {
        // Records the profile as persistentDataPath/modio/profiles/<id>.txt and answers its new id.
        public static Task<ResultAnd<ModId>> CreateModProfile(CreationToken token, ModProfileDetails modProfileDetails)
        {
            var answer = new ResultAnd<ModId>();
            if (!ModIOUnity.IsInitialized()) answer.result = Result.Error("mod.io is not initialized");
            else if (token == null) answer.result = Result.Error("no creation token");
            else if (modProfileDetails == null || string.IsNullOrEmpty(modProfileDetails.name) || string.IsNullOrEmpty(modProfileDetails.summary))
                answer.result = Result.Error("a mod profile needs a name and a summary");
            else
            {
                long id = ModIOUnity.NextModId();
                Directory.CreateDirectory(ModIOUnity.ProfilesFolder);
                File.WriteAllLines(Path.Combine(ModIOUnity.ProfilesFolder, id + ".txt"),
                    new[] { modProfileDetails.name, modProfileDetails.summary, modProfileDetails.description ?? "" });
                answer.result = Result.Ok;
                answer.value = new ModId(id);
            }
            return Task.FromResult(answer);
        }

        // Copies the mod's folder into persistentDataPath/modio/uploads/<modId>/.
        public static Task<Result> UploadModfile(ModfileDetails modfile)
        {
            Result result;
            if (!ModIOUnity.IsInitialized()) result = Result.Error("mod.io is not initialized");
            else if (modfile?.modId == null || modfile.modId.Value.id < 0) result = Result.Error("no mod id");
            else if (string.IsNullOrEmpty(modfile.directory) || !Directory.Exists(modfile.directory))
                result = Result.Error("directory not found: " + modfile?.directory);
            else
            {
                try
                {
                    string target = Path.Combine(ModIOUnity.UploadsFolder, modfile.modId.Value.id.ToString());
                    if (Directory.Exists(target)) Directory.Delete(target, true);
                    CopyFolder(modfile.directory, target);
                    result = Result.Ok;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    result = Result.Error(e.Message);
                }
            }
            return Task.FromResult(result);
        }

        static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (var dir in Directory.GetDirectories(from))
                CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }
}

namespace ModIO.UI
{
    // The namespace is imported by the game; nothing from it is used.
    public static class ModIOUIInfo { }
}
