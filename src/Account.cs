using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Conta do jogador neste cliente. Offline: contas locais (senha com sal, em PlayerPrefs).
    /// Online: o servidor confere a senha e só avisa o nome (SetOnline). Os saves do perfil e
    /// do mundo ficam em chaves por conta (Suffix).
    /// </summary>
    public static class Account
    {
        const string KeyPrefix = "Obsanix.Account.";
        const string LastUserKey = KeyPrefix + "LastUser";
        const string LegacyKey = KeyPrefix + "LegacyOwner";

        /// <summary>Nome da conta logada ("" sem conta).</summary>
        public static string Current { get; private set; } = "";
        public static bool LoggedIn { get; private set; }

        /// <summary>Último usuário que entrou (preenche o formulário de login).</summary>
        public static string LastUser
        {
            get { return PlayerPrefs.GetString(LastUserKey, ""); }
            private set { PlayerPrefs.SetString(LastUserKey, value ?? ""); PlayerPrefs.Save(); }
        }

        /// <summary>Sufixo das chaves de save desta conta ("" sem conta).</summary>
        public static string Suffix => LoggedIn ? "." + Current.ToLowerInvariant() : "";

        /// <summary>
        /// O save antigo (sem sufixo, de antes das contas) fica com a primeira conta que o pede;
        /// as outras contas nunca o leem.
        /// </summary>
        public static bool ClaimLegacy()
        {
            if (!LoggedIn) return false;
            string owner = PlayerPrefs.GetString(LegacyKey, "");
            if (owner.Length == 0)
            {
                PlayerPrefs.SetString(LegacyKey, Current.ToLowerInvariant());
                PlayerPrefs.Save();
                return true;
            }
            return owner == Current.ToLowerInvariant();
        }

        // ---- nomes ----
        /// <summary>Nome aceito para entrar (null = ok, senão a mensagem).</summary>
        public static string ValidateUser(string user)
        {
            if (string.IsNullOrWhiteSpace(user)) return "Digite o nome de usuário.";
            if (user.Length > 40) return "Nome de usuário longo demais.";
            foreach (char c in user) if (char.IsControl(c)) return "Nome de usuário inválido.";
            return null;
        }

        /// <summary>Nome aceito para uma conta nova: 3 a 16 letras, números, '.', '-' ou '_'.</summary>
        public static string ValidateNewUser(string user)
        {
            string err = ValidateUser(user);
            if (err != null) return err;
            if (user.Length < 3 || user.Length > 16) return "O nome de usuário precisa ter de 3 a 16 caracteres.";
            foreach (char c in user)
                if (!(c < 128 && (char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '-')))
                    return "Use só letras, números, '.', '-' e '_' no nome de usuário.";
            return null;
        }

        // ---- senha ----
        public static string NewSaltString()
        {
            byte[] b = new byte[16];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(b);
            return Hex(b);
        }

        /// <summary>Compara o hash calculado com o guardado em tempo constante.</summary>
        public static bool VerifyPassword(string computed, string stored)
        {
            if (string.IsNullOrEmpty(computed) || string.IsNullOrEmpty(stored)) return false;
            bool? pbkdf = WorldServer.PbkdfMatches(computed, stored);   // conta no formato novo do servidor
            if (pbkdf.HasValue) return pbkdf.Value;
            byte[] a = Encoding.UTF8.GetBytes(computed), b = Encoding.UTF8.GetBytes(stored);
            return CryptographicOperations.FixedTimeEquals(a, b);
        }

        static string HashLocal(string salt, string pass)
        {
            using (var sha = SHA256.Create())
                return Hex(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + "|obsanix-local|" + pass)));
        }

        static string Hex(byte[] b)
        {
            var sb = new StringBuilder(b.Length * 2);
            foreach (var x in b) sb.Append(x.ToString("x2"));
            return sb.ToString();
        }

        static string UserKey(string user) => KeyPrefix + "User." + user.ToLowerInvariant();

        // ---- contas locais (jogo offline) ----
        /// <summary>Cria a conta local e entra. null = ok, senão a mensagem de erro.</summary>
        public static string Register(string user, string pass)
        {
            user = (user ?? "").Trim();
            string err = ValidateNewUser(user);
            if (err != null) return err;
            if (string.IsNullOrEmpty(pass)) return "Digite uma senha.";
            if (PlayerPrefs.HasKey(UserKey(user))) return "Esse nome de usuário já existe.";
            string salt = NewSaltString();
            PlayerPrefs.SetString(UserKey(user), user + "\n" + salt + "\n" + HashLocal(salt, pass));
            PlayerPrefs.Save();
            Enter(user);
            return null;
        }

        /// <summary>Entra numa conta local. null = ok, senão a mensagem de erro.</summary>
        public static string Login(string user, string pass)
        {
            user = (user ?? "").Trim();
            string err = ValidateUser(user);
            if (err != null) return err;
            string[] rec = PlayerPrefs.GetString(UserKey(user), "").Split('\n');
            if (rec.Length < 3 || !VerifyPassword(HashLocal(rec[1], pass ?? ""), rec[2]))
                return "Usuário ou senha incorretos.";
            Enter(rec[0]);
            return null;
        }

        /// <summary>O servidor aceitou o login: a conta é a dele.</summary>
        public static void SetOnline(string user)
        {
            Enter(string.IsNullOrEmpty(user) ? LastUser : user);
        }

        public static void Logout()
        {
            if (!LoggedIn) return;
            Unload();
            LoggedIn = false;
            Current = "";
        }

        static void Enter(string user)
        {
            // o perfil e o mundo em memória são da conta anterior: grava e larga antes de trocar
            Unload();
            Current = user;
            LoggedIn = true;
            LastUser = user;
        }

        static void Unload()
        {
            WorldSave.Unload();
            Profile.Unload();
        }
    }
}
