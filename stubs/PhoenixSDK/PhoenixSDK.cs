// Stand-in for the maker's SDK (CaldeZa.PhoenixSDK): asks the lobby at GameConfigs' lobby address
// for a room's machine over one text line, and builds invite links.
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using proto.msg_system;

namespace CaldeZa
{
    public class PhoenixSDK : MonoBehaviour
    {
        // "FIND game version code" is answered "MACHINE code host port" or "ERROR key". Both
        // callbacks run on the main thread; onError gets a null key when the lobby can't be reached.
        public void FindMachineRequest(string game, string version, string code, Action<Machine> onSuccess, Action<int, string> onError)
        {
            StartCoroutine(Find("FIND " + game + " " + version + " " + code, onSuccess, onError));
        }

        IEnumerator Find(string request, Action<Machine> onSuccess, Action<int, string> onError)
        {
            Task<string> answer = Task.Run(() => Ask(request));
            while (!answer.IsCompleted)
            {
                yield return null;
            }
            string[] words = answer.IsFaulted || answer.Result == null ? new string[0] : answer.Result.Split(' ');
            if (words.Length == 4 && words[0] == "MACHINE")
            {
                onSuccess(new Machine { code = words[1], host = words[2], port = int.Parse(words[3]) });
            }
            else
            {
                onError(-1, words.Length == 2 ? words[1] : null);
            }
        }

        static string Ask(string request)
        {
            using (TcpClient tcp = new TcpClient(GameConfigs.LobbyAddress, GameConfigs.LobbyPort))
            {
                new StreamWriter(tcp.GetStream()) { AutoFlush = true }.WriteLine(request);
                return new StreamReader(tcp.GetStream()).ReadLine();
            }
        }

        public string GenerateLinkInviteToJoinRoom(string code)
        {
            return string.Format(GameConfigs.InviteLinkFormat, code);
        }
    }
}
