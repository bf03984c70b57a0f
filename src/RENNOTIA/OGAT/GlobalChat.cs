/*
 * Keeps a TCP connection to a line-based chat server and draws the chat panel with Unity's
 * immediate-mode GUI. OnEnable starts two coroutines. One reconnects every 5 seconds while there
 * is no connected socket and the session token is non-empty. The other asks for stats every 30
 * seconds on the server list. After a connect, connectCallback starts the receive chain and sends
 * the login line. receiveCallback then buffers text, splits it into complete lines and turns
 * "sys|" and "say|" lines into player counts, the message of the day, the friend list and chat
 * messages. draw is called from the host's GUI pass and routes the Return key to world or match
 * chat according to mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using RENNOTIA.Util;
using UnityEngine;

namespace RENNOTIA.OGAT
{
    public class GlobalChat : MonoBehaviour
    {
        /// <summary>
        /// Selects what the panel body draws. Only CHAT_VIEW and MATCH_VIEW have tab buttons in
        /// draw, so FRIENDS_VIEW is reached only by setting mode from outside.
        /// </summary>
        public enum Mode
        {
            CHAT_VIEW, FRIENDS_VIEW, MATCH_VIEW
        };

        /// <summary>
        /// Parsed with IPAddress.Parse in _connectToServer, so it must be a literal IPv4 address
        /// (the socket is InterNetwork); a host name throws there.
        /// </summary>
        public string ip = string.Empty;
        public int port = 1234;
        /// <summary>
        /// Text being typed in world chat. _drawChatroom cuts it to 100 characters after each draw,
        /// and _sendGlobalChatText clears it after sending.
        /// </summary>
        string _chatLineText = string.Empty;
        public string color_sysMessages = "#ffffff";
        public Chat matchChat;
        public UserProfile _userProfile;
        /// <summary>
        /// -1 means no count is known. draw then greys the panel and shows the offline label. The
        /// "welcome" and "stats" system lines set it.
        /// </summary>
        public int numPlayersInChat;
        public int nInGame = -1;
        public GUIStyle style_globalChatLine;
        /// <summary>
        /// Message-of-the-day text from a "sys|motd" line; while it is empty the MOTD button is
        /// disabled.
        /// </summary>
        string _motd = string.Empty;
        string _motd_url = string.Empty;
        Vector2 _globalChatScroll = Vector2.zero;
        public Vector2 userListScroll = Vector2.zero;
        /// <summary>
        /// Shared empty option array, so GUILayout calls do not build a new params array on every
        /// pass.
        /// </summary>
        readonly GUILayoutOption[] nullOpt = new GUILayoutOption[0];
        [SerializeField]
        List<ChatMsg> _chatMessages = new List<ChatMsg>();
        /// <summary>
        /// Last in-game status sent as "/st", so that Update sends only on a change between in-game
        /// and idle.
        /// </summary>
        bool _chatStatusInGame;
        [SerializeField]
        UTF8Encoding _encoding = new UTF8Encoding();
        /// <summary>
        /// Null when there is no connection. OnDisable, resetConnection and a zero-byte receive
        /// close it and set it to null, and _connectThread treats null as the cue to reconnect.
        /// </summary>
        Socket _clientSocket;
        public bool isTeamChat;
        public Mode mode;

        [SerializeField]
        List<ChatUser> _friendList = new List<ChatUser>();
        [SerializeField]
        List<string> _matchLines = new List<string>();

        void OnEnable()
        {
            // Cleared so that the first Update in an in-game state after re-enabling reports "G"
            // again.
            _chatStatusInGame = false;
            // The UserProfile must sit on the same GameObject; _connectThread reads its
            // session_token and connectCallback reads its name and uid.
            _userProfile = GetComponent<UserProfile>();
            StartCoroutine(_connectThread());
            StartCoroutine(_askForStats());
        }

        void OnDisable()
        {
            // Stops the reconnect and stats loops and any running profile fetch before the socket
            // goes, so nothing reopens it while disabled.
            StopAllCoroutines();
            if (_clientSocket != null)
            {
                _clientSocket.Close();
                _clientSocket = null;
            }
        }

        void Update()
        {
            // A dedicated server never reports a chat status.
            if (Config.dedicated_server_active) return;

            // Match-chat rate meter: it drops by one per second, never below zero, and each sent
            // match message adds 1. _drawMatchGUI disables the field at 1.5 or more. For example,
            // two quick sends give 2.0, and the field stays disabled for about half a second until
            // the meter falls below 1.5.
            _matchChatUsage = Mathf.Max(0, _matchChatUsage - Time.deltaTime);

            // controlla se lo stato di gioco e' cambiato
            Game game = Game.instance;
            // Lobby, map loading, play and results all count as "G"; any other state counts as
            // "I". Each is sent once per transition.
            if (game.currentState == game.state_inGame || game.currentState == game.state_lobby || game.currentState == game.state_loadMap || game.currentState == game.state_results)
            {
                if (!_chatStatusInGame)
                {
                    // sono in game
                    string data = string.Format("/st|{0}", "G");
                    _sendMsg(data);
                    _chatStatusInGame = true;
                }
            }
            else
            {
                if (_chatStatusInGame)
                {
                    // non sono piu' in game
                    string data = string.Format("/st|{0}", "I");
                    _sendMsg(data);
                    _chatStatusInGame = false;
                }
            }
        }

        [SerializeField]
        string _receivedData = string.Empty;

        /// <summary>
        /// After this, _connectThread sees a null socket and reconnects within 5 seconds if a
        /// session token exists. Until the next "welcome" or "stats" line arrives, the -1 counts
        /// make draw show the chat as offline.
        /// </summary>
        public void resetConnection()
        {
            numPlayersInChat = -1;
            nInGame = -1;
            if (_clientSocket != null) {
                _clientSocket.Close();
                _clientSocket = null;
            }
        }

        /// <summary>
        /// Polls every 5 seconds. It does nothing while connected or while the session token is
        /// empty, and otherwise starts a fresh asynchronous connect whose result arrives in
        /// connectCallback.
        /// </summary>
        IEnumerator _connectThread()
        {
            WaitForSeconds pauseTime = new WaitForSeconds(5.0f);
            while(true) {
                if (_clientSocket != null && _clientSocket.Connected) {
                    yield return pauseTime;
                    continue;
                }

                // A guest session still carries the token "guest" (see connectCallback), so only
                // an empty token holds the connection back.
                if (_userProfile.session_token == string.Empty) {
                    yield return pauseTime;
                    continue;
                }

                _connectToServer();
                yield return pauseTime;
            }
        }

        /// <summary>
        /// Every 30 seconds, while the current state is State.ServerList and the socket is
        /// connected, sends "/stats". The "sys|stats" reply refreshes numPlayersInChat and nInGame.
        /// </summary>
        IEnumerator _askForStats()
        {
            WaitForSeconds pauseTime = new WaitForSeconds(30.0f);
            while (true)
            {
                if (Game.instance.currentState is State.ServerList)
                {
                    if (_clientSocket != null && _clientSocket.Connected) {
                        _sendMsg("/stats");
                    }
                }
                yield return pauseTime;
            }
        }

        void _connectToServer()
        {
            // Marks the chat as offline until the server's "welcome" line arrives on the new
            // connection.
            numPlayersInChat = -1;
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(ip), port);

            // A new socket replaces the field on every attempt; the receive and send callbacks
            // always use whatever the field holds at that moment.
            _clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            _clientSocket.BeginConnect(endPoint, new AsyncCallback(connectCallback), null);

            Debug.Log("Connecting to ChatServer... " + ip);
        }

        /// <summary>
        /// Runs when the connect attempt ends, whether it succeeded or not. EndConnect errors are
        /// only logged, and the Connected check decides whether to go on. The receive is posted
        /// before the login line is sent.
        /// </summary>
        public void connectCallback(IAsyncResult asyncConnect)
        {
            try {
                _clientSocket.EndConnect(asyncConnect);
            }
            catch (SocketException ex){
                Debug.Log(ex);
            }
            catch (Exception ex) {
                Debug.LogError(ex);
            }

            if (!_clientSocket.Connected) {
                return;
            }

            Debug.Log("Connected to ChatServer");
            // One receive chain per connection: each receive posts the next.
            askForData();
            // Login line: "/login|username|token|country|uid". For a guest token the uid field is
            // empty, so the line ends with "|".
            string data =
                string.Format("/login|{0}|{1}|{2}|{3}",
                              _userProfile.username,
                              _userProfile.session_token,
                              Game.instance.myCountry,
                              _userProfile.session_token == "guest" ? string.Empty : _userProfile.uid);
            _sendMsg(data);
        }

        /// <summary>
        /// Drops empty or whitespace-only messages, and also drops messages silently when there is
        /// no socket. Every message goes out with a "\r\n\n" terminator.
        /// </summary>
        private void _sendMsg(string msg)
        {
            if (msg.Trim() == string.Empty)
            {
                return;                
            }

            // For example, "/stats" becomes 9 bytes: 6 characters plus the 3-character terminator,
            // each one byte in UTF-8.
            byte[] sendBuf = _encoding.GetBytes(msg + "\r\n\n");

            if (_clientSocket != null)
            {
                _clientSocket.BeginSend(sendBuf, 0, sendBuf.Length, SocketFlags.None, new AsyncCallback(_onSend), null);
            }
        }

        void _onSend(IAsyncResult result)
        {
            // Completes the asynchronous send. Nothing here catches an exception thrown by
            // EndSend.
            _clientSocket.EndSend(result);
        }

        private void askForData()
        {
            // Uses a fresh 32768-byte buffer per receive and passes it as the async state, so the
            // callback decodes exactly the buffer that was filled.
            StateObject rec = new StateObject(32768);
            _clientSocket.BeginReceive(rec.buffer, 0, rec.buffer.Length, 0, new AsyncCallback(receiveCallback), rec);
        }

        /// <summary>
        /// Handles one completed receive and always ends by posting the next one, unless the peer
        /// has closed or the socket is no longer connected.
        /// </summary>
        public void receiveCallback(IAsyncResult asyncReceive)
        {
            
            StateObject rec = (StateObject)asyncReceive.AsyncState;

            int read = _clientSocket.EndReceive(asyncReceive);
            // Zero bytes means the server closed the stream. Closing and nulling the socket lets
            // _connectThread start a new connection.
            if (read == 0)
            {
                _clientSocket.Close();
                _clientSocket = null;
                return;
            }

            if (!_clientSocket.Connected) {
                return;
            }

            try {
                string chunk = _encoding.GetString(rec.buffer, 0, read);
                _receivedData += chunk;

                // Only text up to the last '\n' is processed; the tail waits for the next chunk.
                // For example, the buffer "sys|stats|12|3\nsay|0|Al" processes "sys|stats|12|3"
                // and keeps "say|0|Al". A chunk with no newline is just stored, and another
                // receive is posted.
                int lastIndex = _receivedData.LastIndexOf('\n');
                if (lastIndex < 0) {
                    askForData();
                    return;
                }

                string validData = _receivedData.Substring(0, lastIndex);
                _receivedData = _receivedData.Substring(lastIndex + 1);

                // Trim removes the '\r' of each line, and blank lines from the "\n\n"-style
                // terminators are skipped.
                string[] lines = validData.Split('\n');
                foreach (string line in lines) {
                    string trimmedLine = line.Trim();
                    if (trimmedLine == string.Empty) continue;

                    if (trimmedLine.StartsWith("sys|")) {
                        // Fields are read by index with no length check. A short line throws, and
                        // the catch below logs the error and skips the rest of this batch; the
                        // next receive is still posted.
                        string[] data = trimmedLine.Split('|');
                        string msgType = data[1];

                        if (msgType == "welcome") {
                            // Layout: "sys|welcome|players|inGame"; both numbers go straight into
                            // the offline check used by draw.
                            numPlayersInChat = int.Parse(data[2]);
                            nInGame = int.Parse(data[3]);
                        }
                        else if (msgType == "motd") {
                            _motd = data[2];
                            _motd_url = data[3];
                            // Blanking the line keeps the "say|" test below from seeing it. The
                            // welcome and msg lines are not blanked, but they start with "sys|",
                            // so that test fails anyway.
                            trimmedLine = string.Empty;
                        }
                        else if (msgType == "msg") {
                            // Stored with the name "system"; the list is locked because
                            // _drawChatroom reads it on the main thread.
                            lock (_chatMessages) { _chatMessages.Add(new ChatMsg("system", data[2])); }
                        }
                        else if (msgType == "fl") {
                            Debug.LogWarning("Ricevo friendlist");
                            Debug.Log(trimmedLine);
                            /* FRIEND LIST
                                * nome-lista, uid, flags
                                * 
                                * flags:
                                *  0: lo sta cercando e non sono ancora amici
                                *  1: sono amici
                                *  
                                */
                            _friendList.Clear();
                            // After "sys|fl" come triples of uid, confirmed flag and online flag.
                            // For example, "sys|fl|42|1|0" adds uid 42, confirmed and offline.
                            // "sys|fl|" splits into three fields, so the list just stays empty. An
                            // incomplete trailing triple overruns the array and lands in the
                            // catch.
                            if (data.Length > 3) {
                                for (int i = 2; i < data.Length; i += 3) {
                                    // An empty uid skips its whole triple.
                                    if (data[i] == string.Empty) continue;
                                    ChatUser newFriend = new ChatUser();
                                    newFriend.uid = data[i];
                                    newFriend.confirmed = data[i + 1] == "1";
                                    if (data[i + 2] == "1") {
                                        newFriend.state = ChatUser.State.ONLINE;
                                    }
                                    else {
                                        newFriend.state = ChatUser.State.OFFLINE;
                                    }
                                    _friendList.Add(newFriend);
                                }
                            }
                            trimmedLine = string.Empty;
                        }
                        else if (msgType == "stats") {
                            // Same layout as "welcome": "sys|stats|players|inGame".
                            numPlayersInChat = int.Parse(data[2]);
                            nInGame = int.Parse(data[3]);
                            trimmedLine = string.Empty;
                        }
                        else if (msgType == "ust") {
                            // Layout: "sys|ust|uid|state". The integer is cast straight to
                            // ChatUser.State and applied to the first friend with that uid; an
                            // unknown uid is ignored.
                            string uid = data[2];
                            int state = int.Parse(data[3]);
                            Debug.Log(string.Format("Ricevo user status per {0}. state: {1}", uid, state));
                            foreach (ChatUser cu in _friendList) {
                                if (cu.uid == uid) {
                                    cu.state = (ChatUser.State)state;
                                    break;
                                }
                            }
                            trimmedLine = string.Empty;
                        }
                        else {
                            // The line is not blanked here, but it starts with "sys|", so the
                            // "say|" branch cannot take it.
                            Debug.LogError("unhandled system chat message: " + msgType);
                        }
                    }
                    // Layout: "say|type|name|message". Only the first two separators are cut, so
                    // the message keeps any later '|'. For example, "say|0|Ann|hi|there" gives the
                    // name "Ann" and the message "hi|there".
                    if (trimmedLine.StartsWith("say|")) {

                        string cut = trimmedLine;

							cut = cut.Substring(4);

							// If no '|' follows "say|", Substring gets -1 as a length and throws
							// into the catch below.
							int cEnd = cut.IndexOf("|");

							string typeChat = cut.Substring(0,cEnd);

							cut = cut.Substring(cEnd+1);

							cEnd = cut.IndexOf("|");

						// Without a second separator no message is added, but the scroll still
						// jumps to the bottom.
						if (cEnd != -1){

							string actorName = cut.Substring(0, cEnd);// Name

							string chatMsg = cut.Substring(cEnd + 1); // Chat Msg
                
							lock (_chatMessages) { _chatMessages.Add (new ChatMsg(actorName, chatMsg)); }
                        
						}
						// A large y scrolls to the bottom; GUILayout clamps it to the content
						// height on the next layout.
						_globalChatScroll.y = 10000;
                    }
                }
            }
            catch (Exception ex) {
                Debug.LogError(ex);
            }

            // Posted even after a parsing exception, so one malformed line does not end the
            // receive chain.
            askForData();
        }

        public int maxControlID;

        /// <summary>
        /// Set the first time the world chat field has keyboard focus. From then on,
        /// drawChatTextField pulls focus back to the field on every pass.
        /// </summary>
        public bool _chatTextFieldHasFocus;
        /// <summary>
        /// Rect of the placeholder label that _drawChatroom lays out; the real text field is drawn
        /// over it with GUI.TextField.
        /// </summary>
        Rect _chatTextFieldRect = new Rect(0, 0, 0, 0);


        /// <summary>
        /// Must run inside an OnGUI pass. Return is handled before any layout and consumed with
        /// Use, so no later control sees it. In FRIENDS_VIEW, Return only consumes the event.
        /// </summary>
        public void draw()
        {
            if (Event.current != null) {
                if (Event.current.type == EventType.keyDown && 
                    Event.current.keyCode == KeyCode.Return) {
                    if (mode == Mode.CHAT_VIEW) {
                        _sendGlobalChatText();
                    }
                    else if (mode == Mode.MATCH_VIEW) {
                        _sendMatchChatText();
                    }
                    Event.current.Use();
                }
            }

            GUILayout.BeginVertical();

            GUILayout.BeginVertical("Chat Panel");
            {
                GUILayout.BeginHorizontal("Panel header dark");
                // While a public profile is shown, the tabs give way to a back button. Clearing
                // uid makes the next pass draw the chatroom again.
                if (friendProfile != null && friendProfile.uid != null) {
                    GUILayout.FlexibleSpace();
                    if (UI.LayoutButton("<< Back to chatroom", "button_small_font")) {
                        friendProfile.uid = null;
                    }
                    GUILayout.FlexibleSpace();
                }
                else {
                    if (UI.LayoutButton("World chat", mode == Mode.CHAT_VIEW ? "button_tab_left_selected" : "button_tab_left")) {
                        mode = Mode.CHAT_VIEW;
                        _globalChatScroll.y = 10000;
                    }
                    // The Match tab exists only in the lobby state.
                    if (Game.instance.currentState == Game.instance.state_lobby) {
                        if (UI.LayoutButton("Match", mode == Mode.MATCH_VIEW ? "button_tab_right_selected" : "button_tab_right")) {
                            mode = Mode.MATCH_VIEW;
                            _globalChatScroll.y = 10000;
                        }
                    }
                    GUILayout.FlexibleSpace();

                }
                GUILayout.EndHorizontal();
                // GUI.enabled stays false for the whole panel until it is reset after the body is
                // drawn.
                if (numPlayersInChat == -1) {
                    GUI.enabled = false;
                    GUILayout.Label("Chat server is offline", "small heading");
                }

                GUILayout.Space(5);
                if (mode == Mode.MATCH_VIEW) {
                    _drawMatchGUI();
                }
                else if (mode == Mode.FRIENDS_VIEW) {
                    _drawFriendsGUI();
                }
                else if (mode == Mode.CHAT_VIEW) {
                    if (friendProfile != null && friendProfile.uid != null) {
                        GUILayout.BeginVertical("Panel body");
                        _drawFriendProfile();
                        GUILayout.EndVertical();
                    }
                    else {
                        _drawChatroom();
                    }
                }
                GUILayout.EndVertical();
                GUI.enabled = true;
            }
            GUILayout.EndVertical();
        }

        void _drawFriendsGUI()
        {
            GUILayout.Label("Friend list", "ChatUserList");
            userListScroll = GUILayout.BeginScrollView(userListScroll, "chat textArea");
            foreach (ChatUser user in _friendList) {
                GUILayout.Label(string.Format("{0} {1} {2}", user.uid, user.confirmed, user.state), "ChatUserList");
            }
            GUILayout.EndScrollView();

            GUILayout.Space(15);
        }

        Vector2 friendProfileScroll = Vector2.zero;
        GUILayoutOption prefixWidth = GUILayout.Width(165);
        /// <summary>
        /// Draws the profile that _showPublicProfile loaded into friendProfile.
        /// </summary>
        void _drawFriendProfile()
        {
            if (friendProfile.uid == null) {
                GUILayout.Label("Retrieving user profile data...", "Paragraph");
                return;
            }
            GUILayout.BeginHorizontal();
            GUILayout.Space(10);
            // avatarIndex indexes Game.instance.avatars directly, so it must be within that
            // array's bounds.
            GUILayout.Label(Game.instance.avatars[friendProfile.avatarIndex].img, "avatarImgSmall");
            GUILayout.BeginVertical();
                GUILayout.BeginHorizontal();
                    GUILayout.Label(friendProfile.username, "H1");
                GUILayout.FlexibleSpace();
                    // An account type of "dev" shows the developer badge; any other non-empty type
                    // shows the premium badge.
                    if (friendProfile.accountType != string.Empty) {
                        if (friendProfile.accountType == "dev") {
                        GUILayout.Label(Game.instance.state_lobby.tex_developer, "Profile badge");
                        }
                        else {
                        GUILayout.Label(Game.instance.state_lobby.tex_premium, "Profile badge");
                        }
                    }
                GUILayout.BeginVertical();
                GUILayout.Space(3);
                GUILayout.Label(friendProfile.accountTypePretty, "AccountTypeSmall");
                GUILayout.EndVertical();
                GUILayout.Space(30);
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                Color prev = GUI.color;
                GUI.color = Color.white;
                // Uses level - 1 as the index, so level 1 picks the first badge and level 0 would
                // be out of range.
                GUILayout.Label(Game.instance.levelBadges_small[friendProfile.level - 1], "AccountTypeSmall", GUILayout.Height(20));
                GUI.color = prev;
                GUILayout.Label("Level " + friendProfile.level, "AccountTypeSmall");
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            GUILayout.EndVertical();

            GUILayout.EndHorizontal();

            friendProfileScroll = GUILayout.BeginScrollView(friendProfileScroll);

            // The clan row appears only for a non-empty clan.
            if (friendProfile.clan.Length != 0) {

                GUILayout.BeginHorizontal();
                    GUILayout.Label("Clan", "Paragraph", prefixWidth);
                    GUILayout.Label(friendProfile.clan, "Paragraph");
                GUILayout.EndHorizontal();
            }

            GUILayout.BeginHorizontal();
            GUILayout.Label("Creation date", "Paragraph", prefixWidth);
            GUILayout.Label(friendProfile.creationDate, "Paragraph");
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("Country", "Paragraph", prefixWidth);
            GUILayout.Label(friendProfile.countryFull, "Paragraph");
            GUILayout.EndHorizontal();

            GUILayout.Space(10);

            UI.LayoutProgressbar(
                string.Format("Total victories: {0}/{1}", friendProfile.nWins, friendProfile.nPlays),
                friendProfile.nWins, friendProfile.nPlays, true, false
                );

            GUILayout.Space(10);

            GUILayout.Label("Guard and Thieves", "H2");

            UI.LayoutProgressbar(
                string.Format("Guard victories: {0}/{1}", friendProfile.nWins_guard, friendProfile.nPlays_guard),
                friendProfile.nWins_guard, friendProfile.nPlays_guard, true, false
                );

            UI.LayoutProgressbar(
                string.Format("Thief victories: {0}/{1}", friendProfile.nWins_thief, friendProfile.nPlays_thief),
                friendProfile.nWins_thief, friendProfile.nPlays_thief, true, false
                );

            GUILayout.Space(10);

            GUILayout.Label("Zombie Rush", "H2");

            UI.LayoutProgressbar(
                string.Format("Survivor victories: {0}/{1}", friendProfile.nWins_survivor, friendProfile.nPlays_survivor),
                friendProfile.nWins_survivor, friendProfile.nPlays_survivor, true, false
                );

            UI.LayoutProgressbar(
                string.Format("Zombie victories: {0}/{1}", friendProfile.nWins_zombie, friendProfile.nPlays_zombie),
                friendProfile.nWins_zombie, friendProfile.nPlays_zombie, true, false
                );

            GUILayout.Space(10);

            GUILayout.Label("Bomb defusal", "H2");

            UI.LayoutProgressbar(
                string.Format("CounterTerror victories: {0}/{1}", friendProfile.nWins_counterTerr, friendProfile.nPlays_counterTerr),
                friendProfile.nWins_counterTerr, friendProfile.nPlays_counterTerr, true, false
                );

            UI.LayoutProgressbar(
                string.Format("Terrorist victories: {0}/{1}", friendProfile.nWins_terrorist, friendProfile.nPlays_terrorist),
                friendProfile.nWins_terrorist, friendProfile.nPlays_terrorist, true, false
                );

            GUILayout.Space(10);

            GUILayout.Label("Team deathmatch", "H2");

            UI.LayoutProgressbar(
                string.Format("Guard victories: {0}/{1}", friendProfile.nWins_tdm_blue, friendProfile.nPlays_tdm_blue),
                friendProfile.nWins_tdm_blue, friendProfile.nPlays_tdm_blue, true, false
                );

            UI.LayoutProgressbar(
                string.Format("Thief victories: {0}/{1}", friendProfile.nWins_tdm_red, friendProfile.nPlays_tdm_red),
                friendProfile.nWins_tdm_red, friendProfile.nPlays_tdm_red, true, false
                );

            GUILayout.Space(10);

            GUILayout.Label("Guards - Team deathmatch", "H2");

            UI.LayoutProgressbar(
                string.Format("Blue victories: {0}/{1}", friendProfile.nWins_gtdm_blue, friendProfile.nPlays_gtdm_blue),
                friendProfile.nWins_gtdm_blue, friendProfile.nPlays_gtdm_blue, true, false
                );

            UI.LayoutProgressbar(
                string.Format("Red victories: {0}/{1}", friendProfile.nWins_gtdm_red, friendProfile.nPlays_gtdm_red),
                friendProfile.nWins_gtdm_red, friendProfile.nPlays_gtdm_red, true, false
                );


            GUILayout.Space(10);

            GUILayout.Label("Mad Ball", "H2");

            UI.LayoutProgressbar(
                string.Format("Blue victories: {0}/{1}", friendProfile.nWins_mb_blue, friendProfile.nPlays_mb_blue),
                friendProfile.nWins_mb_blue, friendProfile.nPlays_mb_blue, true, false
                );

            UI.LayoutProgressbar(
                string.Format("Red victories: {0}/{1}", friendProfile.nWins_mb_red, friendProfile.nPlays_mb_red),
                friendProfile.nWins_mb_red, friendProfile.nPlays_mb_red, true, false
                );


            GUILayout.Space(10);

            GUILayout.Label("Soccer", "H2");

            UI.LayoutProgressbar(
                string.Format("Blue victories: {0}/{1}", friendProfile.nWins_soc_blue, friendProfile.nPlays_soc_blue),
                friendProfile.nWins_soc_blue, friendProfile.nPlays_soc_blue, true, false
                );

            UI.LayoutProgressbar(
                string.Format("Red victories: {0}/{1}", friendProfile.nWins_soc_red, friendProfile.nPlays_soc_red),
                friendProfile.nWins_soc_red, friendProfile.nPlays_soc_red, true, false
                );


            GUILayout.Space(10);

            GUILayout.Label("Instagib", "H2");

            UI.LayoutProgressbar(
                string.Format("Blue victories: {0}/{1}", friendProfile.nWins_ig_blue, friendProfile.nPlays_ig_blue),
                friendProfile.nWins_ig_blue, friendProfile.nPlays_ig_blue, true, false
                );

            UI.LayoutProgressbar(
                string.Format("Red victories: {0}/{1}", friendProfile.nWins_ig_red, friendProfile.nPlays_ig_red),
                friendProfile.nWins_ig_red, friendProfile.nPlays_ig_red, true, false
                );


            GUILayout.Space(10);

            GUILayout.Label("V.I.P. Escape", "H2");

            UI.LayoutProgressbar(
                string.Format("Guards victories: {0}/{1}", friendProfile.nWins_vip_blue, friendProfile.nPlays_vip_blue),
                friendProfile.nWins_vip_blue, friendProfile.nPlays_vip_blue, true, false
                );

            UI.LayoutProgressbar(
                string.Format("Killers victories: {0}/{1}", friendProfile.nWins_vip_red, friendProfile.nPlays_vip_red),
                friendProfile.nWins_vip_red, friendProfile.nPlays_vip_red, true, false
                );

            
            GUILayout.Space(10);

            GUILayout.Label("Capture the flag", "H2");

            UI.LayoutProgressbar(
                string.Format("Blue victories: {0}/{1}", friendProfile.nWins_ctf_blue, friendProfile.nPlays_ctf_blue),
                friendProfile.nWins_ctf_blue, friendProfile.nPlays_ctf_blue, true, false
                );

            UI.LayoutProgressbar(
                string.Format("Red victories: {0}/{1}", friendProfile.nWins_ctf_red, friendProfile.nPlays_ctf_red),
                friendProfile.nWins_ctf_red, friendProfile.nPlays_ctf_red, true, false
                );

            GUILayout.Space(10);

            GUILayout.Label("Capture the flag (Instagib)", "H2");

            UI.LayoutProgressbar(
                string.Format("Blue victories: {0}/{1}", friendProfile.nWins_igctf_blue, friendProfile.nPlays_igctf_blue),
                friendProfile.nWins_igctf_blue, friendProfile.nPlays_igctf_blue, true, false
                );

            UI.LayoutProgressbar(
                string.Format("Red victories: {0}/{1}", friendProfile.nWins_igctf_red, friendProfile.nPlays_igctf_red),
                friendProfile.nWins_igctf_red, friendProfile.nPlays_igctf_red, true, false
                );

            GUILayout.Space(10);

            GUILayout.Label("Capture the flag (Guards only)", "H2");

            UI.LayoutProgressbar(
                string.Format("Blue victories: {0}/{1}", friendProfile.nWins_gctf_blue, friendProfile.nPlays_gctf_blue),
                friendProfile.nWins_gctf_blue, friendProfile.nPlays_gctf_blue, true, false
                );

            UI.LayoutProgressbar(
                string.Format("Red victories: {0}/{1}", friendProfile.nWins_gctf_red, friendProfile.nPlays_gctf_red),
                friendProfile.nWins_gctf_red, friendProfile.nPlays_gctf_red, true, false
                );


            GUILayout.Space(10);

            GUILayout.Label("Slender", "H2");

            UI.LayoutProgressbar(
                string.Format("Guards victories: {0}/{1}", friendProfile.nWins_sl_blue, friendProfile.nPlays_sl_blue),
                friendProfile.nWins_sl_blue, friendProfile.nPlays_sl_blue, true, false
                );

            UI.LayoutProgressbar(
                string.Format("Slender victories: {0}/{1}", friendProfile.nWins_sl_red, friendProfile.nPlays_sl_red),
                friendProfile.nWins_sl_red, friendProfile.nPlays_sl_red, true, false
                );

            GUILayout.EndScrollView();

            GUILayout.FlexibleSpace();
        }

        /// <summary>
        /// Draws the MOTD button, the newest 150 chat messages and the input row. It is called only
        /// in CHAT_VIEW with no profile open.
        /// </summary>
        void _drawChatroom()
        {
            // The button is greyed until a motd line arrives. A click records an analytics event
            // and opens _motd_url.
            GUI.enabled = _motd != string.Empty;
            if (UI.LayoutButton(_motd, "MOTD", nullOpt))
            {
                Analytics.NewEvent("btn", 0, "MOTDClicked");
                Utils.OpenURL(_motd_url);
            }
            GUI.enabled = true;
            // The lock is held while trimming and drawing, because the receive callback may add to
            // the list at the same time.
            lock (_chatMessages) {
            // Drops the oldest messages first, leaving the newest 150.
            while (_chatMessages.Count > 150) {
                _chatMessages.RemoveAt(0);
            }
            int msgShown = 0;
            _globalChatScroll = GUILayout.BeginScrollView(_globalChatScroll, "chat textArea",nullOpt);
            GUILayout.FlexibleSpace();
            try
            {
                for (int i = 0; i < _chatMessages.Count; i++)
                {
                    // An entry with an empty tooltip is a plain label. One with a tooltip becomes
                    // a button, and clicking it drops the tooltip's first three characters (the
                    // "cu:" prefix that handleTooltips also reads) to get the username whose
                    // profile is fetched.
                    if (_chatMessages[i].gc.tooltip == string.Empty)
                    {
                        GUILayout.Label(_chatMessages[i].gc, "chat text", nullOpt);
                        msgShown++;
                    }
                    else {
                        if (UI.LayoutButton(_chatMessages[i].gc, "chat text"))
                        {
                            string cleanName = _chatMessages[i].gc.tooltip.Substring(3);
                            StartCoroutine(_showPublicProfile(cleanName));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Layout errors inside the list are logged as warnings; the scroll view is still
                // closed after the lock is released.
                Debug.LogWarning(ex);
            }
            }
            GUILayout.EndScrollView();

            GUILayout.BeginHorizontal("Panel footer dark",nullOpt);
            // The 290-pixel label only reserves layout space; its rect is read back and the real
            // field is drawn there.
            GUILayout.Label("placeholder", "Chat Text Field", GUILayout.Width(290));
            _chatTextFieldRect = GUILayoutUtility.GetLastRect();
            drawChatTextField();

            // The cut happens after the field has drawn, so a longer paste shows for one pass and
            // is then trimmed to 100 characters.
            if (_chatLineText.Length > 100) {
                _chatLineText = _chatLineText.Substring(0, 100);
            }
            
            GUILayout.EndHorizontal();

        }

        /// <summary>
        /// Draws the world chat input at the reserved rect. It returns early outside CHAT_VIEW.
        /// </summary>
        void drawChatTextField()
        {
            if (mode != Mode.CHAT_VIEW) {
                return;
            }
            int currControlID = 0;
            // The control ID is taken only for the debug overlay below.
            currControlID = GUIUtility.GetControlID(FocusType.Passive);
            GUI.SetNextControlName("GlobalChatTextField");
            _chatLineText = GUI.TextField(_chatTextFieldRect, _chatLineText, "Chat Text Field");

            if (GUI.GetNameOfFocusedControl() == "GlobalChatTextField") {
                _chatTextFieldHasFocus = true;
            }
            if (_chatTextFieldHasFocus) {
                // Moves the caret past the end of the at most 100-character text and clears the
                // selection on every pass, so refocusing does not select the typed text.
                TextEditor editor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl);
                editor.pos = 100000;
                editor.SelectNone();

                GUI.FocusControl("GlobalChatTextField");
            }
            //DEBUG CTRL ID
            if (PlayerPrefs.GetInt("ShowDebugMsg", 0) == 1) {
                _chatTextFieldRect.width -= 5;
                GUI.color = new Color(0.3f, 0.3f, 0.3f);
                GUI.Label(_chatTextFieldRect, "Curr:" + currControlID.ToString() + " - Hot:" + GUIUtility.hotControl.ToString() + " - Focus: " + GUI.GetNameOfFocusedControl(), "Mini label right");
                GUI.color = Color.white;
            }
        }

        /// <summary>
        /// Call after drawing, while GUI.tooltip holds the hovered control's tooltip. Only "cu:"
        /// tooltips get a box, and guest names are skipped.
        /// </summary>
        public void handleTooltips()
        {
            if (GUI.tooltip != null)
            {
                var guiMouse = GUIUtility.ScreenToGUIPoint(Input.mousePosition);

                // username tooltip
                if (GUI.tooltip.StartsWith("cu:")) {
                    string username = GUI.tooltip.Substring(3);
                    if(username.StartsWith("Guest_"))
                    {
                        return;
                    }
                    string msg = string.Format("<color={0}>{1}</color> - Click to see full profile", "#d57801", username);
                    // The box sits 10 pixels right of and 15 below the pointer, with y flipped
                    // against Screen.height.
                    Rect r = new Rect(guiMouse.x + 10, Screen.height - guiMouse.y + 15, 250, 35);
                    // Clamps the box to the screen. For example, with the pointer 20 pixels from
                    // the right edge, x becomes Screen.width - 10 and is then pulled back to
                    // Screen.width - 250.
                    r.x = Mathf.Min((Screen.width - r.width), r.x);
                    r.y = Mathf.Min((Screen.height - r.height), r.y);
                    GUI.Label(r, msg, "tooltip");
                }
            }
        }

        /// <summary>
        /// Shares _globalChatScroll with the world view, so a jump to the bottom in either tab
        /// affects both.
        /// </summary>
        void _drawMatchGUI()
        {
            _globalChatScroll = GUILayout.BeginScrollView(_globalChatScroll, "chat textArea");
            foreach (string line in _matchLines) {
                GUILayout.Label(line, "chat text");
            }

            GUILayout.EndScrollView();
            GUILayout.BeginHorizontal("Panel footer dark");

            // The button shows the current scope and flips it on click; isTeamChat is passed to
            // Server.sendChatMsg.
            if(isTeamChat) {
                if (UI.LayoutButton("TEAM", "All Team switch")) {
                    isTeamChat = false;
                }
            }
            else {
                if (UI.LayoutButton("ALL", "All Team switch")) {
                    isTeamChat = true;
                }
            }

            // The field is disabled while the rate meter updated in Update is at 1.5 or more.
            GUI.enabled = _matchChatUsage < 1.5f;
            GUI.SetNextControlName("GlobalChatTextField");
            matchChat.chat_msg = GUILayout.TextField(matchChat.chat_msg, "Chat Text Field", GUILayout.Width(255));
            // Focus is forced onto the match field on every pass.
            GUI.FocusControl("GlobalChatTextField");
            GUI.enabled = true;
            //DEBUG CTRL
			
            if (PlayerPrefs.GetInt("ShowDebugMsg", 0) == 1){
                 Rect currControlId = GUILayoutUtility.GetLastRect();
                 int CurrCtrl = GUIUtility.GetControlID(FocusType.Native);
                 currControlId.width -= 5;
                 GUI.color = new Color(0.3f, 0.3f, 0.3f);
                GUI.Label(currControlId, CurrCtrl.ToString(), "Mini label right");
                GUI.color = Color.white;
		    }
            if (matchChat.chat_msg.Length > 100) {
                matchChat.chat_msg = matchChat.chat_msg.Substring(0, 100);
            }

            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Sends the typed world chat line and then clears it. The exact text "/graph" switches
        /// locally to the "stats" state and sends nothing. Other text starting with "/" goes out
        /// raw as a command. Plain text is trimmed and wrapped, so "hello " is sent as
        /// "say|0|hello".
        /// </summary>
        void _sendGlobalChatText()
        {
            if (_chatLineText.Trim() != string.Empty) {
                if (_chatLineText == "/graph") {
                    Game.instance.useState("stats");
                }
                else if (_chatLineText.StartsWith("/")) {
                    _sendMsg(_chatLineText.Trim());
                }
                else {

                 _sendMsg("say|0|" + _chatLineText.Trim());
                }
                _chatLineText = string.Empty;
                _globalChatScroll.y = 10000;
            }
        }

        /// <summary>
        /// Empty input sends nothing, but the field is still cleared. Each real send adds 1 to the
        /// rate meter.
        /// </summary>
        void _sendMatchChatText()
        {
            string text = matchChat.chat_msg.Trim();
            if (text != string.Empty) {
                _matchChatUsage += 1;
                Server.sendChatMsg(NetPlayer.myNetPlayer, text, isTeamChat);
            }
            matchChat.chat_msg = string.Empty;
            _globalChatScroll.y = 10000;
        }

        /// <summary>
        /// A line from the actor "system" is drawn in the highlight colour; any other line shows
        /// the name followed by grey text. Only the newest 150 lines are kept.
        /// </summary>
        public void addMatchLine(string actorName, string line)
        {
            if (actorName == "system") {
                _matchLines.Add(string.Format("<color={0}>{1}</color>", "#d57801", line.Trim()));
            }
            else {
                _matchLines.Add(actorName + "<color=#969696> :  " + line.Trim() + "</color>");
            }
            while (_matchLines.Count > 150) {
                _matchLines.RemoveAt(0);
            }
            _globalChatScroll.y = 10000;
        }

        public void resetMatchChat()
        {
            _matchLines.Clear();
            _globalChatScroll.y = 10000;
        }

        /// <summary>
        /// Added to this GameObject when a name is first clicked. While its uid is non-null, the
        /// chat tab shows the profile instead of the chatroom.
        /// </summary>
        public UserProfile friendProfile;

        bool friendProfile_isFriend;

        /// <summary>
        /// Guest names are skipped. The coroutine waits one frame after creating the component,
        /// then POSTs the username as field "u". On a network error uid is set to null, which
        /// returns the view to the chatroom. On success the reply is loaded as XML, and
        /// friendProfile_isFriend is set if the loaded uid is in the friend list.
        /// </summary>
        IEnumerator _showPublicProfile(string username)
        {
            if (username.StartsWith("Guest_")) {
                yield break;
            }
            if (friendProfile == null) {
                friendProfile = gameObject.AddComponent<UserProfile>();
            }
            yield return null;

            WWWForm postData = new WWWForm();
            postData.AddField("u", username);

            WWW www = new WWW("https://profiles.example/api/profile", postData);
            yield return www;
            if (www.error != null) {
                Debug.LogError("Error downloading public profile info: " + www.error);
                friendProfile.uid = null;
            }
            else {
                friendProfile.loadFromWebAppXML(www.text);
                friendProfile_isFriend = false;
                foreach (ChatUser cu in _friendList) {
                    if (cu.uid == friendProfile.uid) {
                        friendProfile_isFriend = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Rate meter for match chat; see Update and _sendMatchChatText.
        /// </summary>
        public float _matchChatUsage;

        /// <summary>
        /// Carries one receive buffer through BeginReceive as the async state.
        /// </summary>
        class StateObject
        {
            internal byte[] buffer;
            internal StateObject(int size) {
                buffer = new byte[size];
            }
        }
    }
}
