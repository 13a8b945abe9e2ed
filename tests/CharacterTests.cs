/*
 * Tests that the account profile keeps its data across save and reload: a picked character look
 * comes back unchanged after logout and login, and importing a truncated backup leaves the saved
 * profile untouched. Each test points Application at its own new temporary data folder, registers
 * an account there, and in finally logs out, resets the folder to null and deletes the directory.
 */
using System.IO;
using SelvaNex;
using UnityEngine;
using Xunit;

namespace SelvaNex.Tests
{
    public class CharacterTests
    {
        // O visual escolhido vai para o perfil da conta (JSON no PlayerPrefs) e volta igual
        // depois de sair, "reabrir o jogo" (PlayerPrefs relido do disco) e entrar de novo.
        [Fact]
        public void PickedLookSurvivesProfileSaveAndLoad()
        {
            // The GUID makes the folder new on every run, so no account or PlayerPrefs from an
            // earlier run can affect the test.
            string dir = Path.Combine(Path.GetTempPath(), "selvanex-look-" + System.Guid.NewGuid().ToString("N"));
            Application.SetDataFolder(dir);
            try
            {
                Assert.Null(Account.Register("ana_teste", "senha123"));
                var picked = new CharacterLook
                {
                    race = 1, gender = 1, hairStyle = 61, hairColor = 3, skin = 2, eyeStyle = 10, eyeColor = 5,
                    mouthStyle = 1, makeup = 3, outfitStyle = 29, outfit = 4, accent = 2, accessory = 35, aura = 2,
                    bodyHeight = 1, bodyBuild = -1,
                };
                // Storing a clone keeps picked as a separate object, which the NotSame check after
                // login depends on.
                Profile.Current.look = picked.Clone();
                Profile.Save();

                Account.Logout();
                Application.SetDataFolder(dir);
                Assert.Null(Account.Login("ana_teste", "senha123"));

                CharacterLook loaded = Profile.Current.look;
                Assert.NotSame(picked, loaded);
                // Comparing the JSON covers every serialized field at once; the checks below
                // single out specific values.
                Assert.Equal(JsonUtility.ToJson(picked), JsonUtility.ToJson(loaded));
                Assert.Equal(picked.Hair, loaded.Hair);
                Assert.Equal(61, loaded.hairStyle);
                Assert.Equal(35, loaded.accessory);
            }
            finally
            {
                Account.Logout();
                Application.SetDataFolder(null);
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        // Um backup cortado ao meio não é um perfil: o perfil salvo continua o mesmo.
        [Fact]
        public void BrokenProfileImportKeepsTheSavedProfile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "selvanex-import-" + System.Guid.NewGuid().ToString("N"));
            Application.SetDataFolder(dir);
            try
            {
                Assert.Null(Account.Register("bia_teste", "senha123"));
                Profile.Current.playerName = "Bia";
                Profile.Current.level = 7;
                Profile.Save();
                string backup = Profile.ExportJson();

                // Keeps only the first half of the text, for example 100 of 200 characters, so the
                // JSON is incomplete.
                Profile.ImportJson(backup.Substring(0, backup.Length / 2));

                Assert.Equal("Bia", Profile.Current.playerName);
                Assert.Equal(7, Profile.Current.level);
                // After Unload the name is read again, so this checks the stored profile and not
                // only the copy in memory.
                Profile.Unload();
                Assert.Equal("Bia", Profile.Current.playerName);
            }
            finally
            {
                Account.Logout();
                Application.SetDataFolder(null);
                try { Directory.Delete(dir, true); } catch { }
            }
        }
    }
}
