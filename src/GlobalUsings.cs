// Apelido das teclas do Input System, o mesmo para todo o projeto.
global using AVKey = UnityEngine.InputSystem.Key;
