// Stand-in for AeLa.EasyFeedback.EFConfig and its board data (Easy Feedback): the feedback settings asset. ServerUrl is
// the address the Trello client sends to; empty, requests fail as with an unreachable server.
using System;
using System.Collections.Generic;
using AeLa.EasyFeedback.APIs;
using UnityEngine;

namespace AeLa.EasyFeedback
{
    public class EFConfig : ScriptableObject
    {
        internal static readonly List<EFConfig> Instances = new List<EFConfig>();

        public bool StoreLocal;
        public string Token;
        public string ServerUrl;
        public Board Board;

        public EFConfig()
        {
            Instances.Add(this);
        }
    }

    [Serializable]
    public class Board
    {
        public string[] ListNames;
        public string[] ListIds;
        public Label[] Labels;
    }
}
