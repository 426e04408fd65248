/*
 * Runs functions of the web root's script file under node and compares what node prints. Node
 * finds the repository root by walking up from the test binary's folder, then starts node -e with
 * a prelude that builds a vm context holding a stub window and document, an opened list that
 * collects every URL passed to window.open and an els map that getElementById reads. The prelude
 * loads the script into that context and prints the value of the test's expression. Each test
 * builds the elements and arrays a page would write, calls the script the way the page's markup
 * does and joins the results into one string.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    // The web root's DravaTor.js run by node with a minimal window and document, called as the pages'
    // links call it.
    public class ClientScriptsTests
    {
        static string Node(string script)
        {
            // Walks up from the test binary's folder until host/start.sh is found; trimming the
            // trailing slash makes GetDirectoryName go up one level each time.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "host/start.sh")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            string file = Path.Combine(dir, "012_DravaTor/src/DravaTor/DravaTor.js");
            // With -e, argv[1] is the script path and argv[2] the expression. The expression's
            // value is printed with console.log, and ctx.open is set so that a bare open call
            // reaches the same stub as window.open.
            string prelude = "var vm = require('vm'), opened = [], els = {}; var window = { open: function(url, name, features) { opened.push(url); return {}; } };" +
                " var document = { getElementById: function(id) { return els[id]; } }; var ctx = vm.createContext({ window: window, document: document, opened: opened, els: els });" +
                " vm.runInContext(require('fs').readFileSync(process.argv[1], 'utf8'), ctx); ctx.open = window.open; console.log(vm.runInContext(process.argv[2], ctx));";
            // Double quotes in the prelude and the expression are escaped so each stays one
            // command-line argument.
            var p = Process.Start(new ProcessStartInfo("node", "-e \"" + prelude.Replace("\"", "\\\"") + "\" \"" + file + "\" \"" + script.Replace("\"", "\\\"") + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Standard error is appended to the output, so a script error appears in the compared
            // string and fails the assertion with its message.
            string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
            p.WaitForExit();
            // Trim removes the newline console.log adds.
            return output.Trim();
        }

        [Fact]
        public void NewApplicationLink_OpensAppModify()
        {
            // Apps.aspx's hlNew: onclick="jsOpen('App_Modify.aspx?app=0&appgroup=0'); return false;"
            Assert.Equal("App_Modify.aspx?app=0&appgroup=0", Node("jsOpen('App_Modify.aspx?app=0&appgroup=0'); opened.join(',')"));
        }

        [Fact]
        public void ShowHideLink_TogglesTableAndImage()
        {
            // App_Forms' plus/minus link: micl2('<table id>', <image>)
            Assert.Equal("|Images/Minus.gif|none|Images/Plus.gif", Node("els.t = { style: { display: 'none' } }; var im = { src: 'Images/Plus.gif' };" +
                " micl2('t', im); var s = els.t.style.display + '|' + im.src; micl2('t', im); s + '|' + els.t.style.display + '|' + im.src"));
        }

        [Fact]
        public void PickerFilter_ListsTheGroupsApplications()
        {
            // FormPicker: the apps of the chosen group and the forms of its first app, from the arrays the page writes
            Assert.Equal("4:A,9:B 5:F", Node("function list(v) { var l = { options: [], selectedIndex: -1, insertBefore: function(o) { this.options.push(o); } }; if (v != null) { l.options.push({ value: v }); l.selectedIndex = 0; } return l; }" +
                " document.createElement = function() { return {}; }; jsAppGroup = ['1', '2']; jsAppsID = ['3', '4;9']; jsAppsName = ['X', 'A;B'];" +
                " jsApp = ['4', '9']; jsTablesID = ['5', '6;7']; jsTablesName = ['F', 'G;H']; var apps = list(), forms = list();" +
                " jsFilterApps_FormPicker(list('2'), apps, forms, null); [apps, forms].map(function(l) { return l.options.map(function(o) { return o.value + ':' + o.innerText; }).join(','); }).join(' ')"));
        }

        [Fact]
        public void GridsWithSearch_LoadScriptFocusesTheFirstSearchBoxAndGoesOn()
        {
            // ViewPage's load handler with two grids whose "Activate search" is on (DataGrid.ascx.cs), then dg_Load
            Assert.Equal("s1 loaded", Node("var focused = [], loaded = false; els.hfTab = { value: '0' }; els.s1 = { focus: function() { focused.push('s1'); } }; els.s2 = { focus: function() { focused.push('s2'); } };" +
                " dg_Load = function() { loaded = true; };" +
                " if (!searchActivated && jsN(el('hfTab').value) == 0) { searchActivated = true; try { el('s1').focus(); } catch (e) { } }" +
                " if (!searchActivated && jsN(el('hfTab').value) == 0) { searchActivated = true; try { el('s2').focus(); } catch (e) { } }dg_Load('C0', 33);" +
                " focused.join(',') + (loaded ? ' loaded' : '')"));
        }

        [Fact]
        public void UserGroupLists_ShowGroupsInBoldAndKeepTheSelectionInTheValueBox()
        {
            // MultiListBox: Rights.GroupsUsers marks groups "<b>name</b>" in the hidden list; the value box holds the
            // selection "[*VS*]"-joined (MultiListBox.ValueSeparator); with DenyMove (SortOrder) there is no first list
            Assert.Equal("Users:bold U3:,Anonymous: U3[*VS*]U2 2", Node("document.createElement = function() { return { style: {}, textContent: '' }; }; function sel(o) { return { options: o, insertBefore: function(x) { this.options.push(x); } }; }" +
                " var lb1 = sel([]), lb2 = sel([]), all = sel([{ value: 'G2', textContent: '<b>Users</b>' }, { value: 'U2', textContent: 'Anonymous' }]), tb = { value: 'U3[*VS*]U2' };" +
                " lb_Items_Load(lb1, '', lb2, '', tb, all, true, false); var s = [lb1, lb2].map(function(l) { return l.options.map(function(o) { return o.textContent + ':' + (o.style.fontWeight || ''); }).join(','); }).join(' ');" +
                " lb_Items_Load(null, null, lb2, null, tb, all, true, false); s + ' ' + lb_Items_JoinValues(lb2) + ' ' + lb2.options.length"));
        }

        [Fact]
        public void DatePickersHiddenBoxChange_SetsTheListsAndTheTimeToThePickedDate()
        {
            // DatePicker.cs: the picker popup writes the hidden box and fires its onchange, dp_SelectDate(this, <time box id>, <day list>, <month list>, <year box>)
            Assert.Equal("17.12.2026 10:30 days:31", Node("function list(n) { var l = { options: [], selectedIndex: 0, insertBefore: function(o) { this.options.push(o); } }; for (var i = 0; i <= n; i++) l.options.push({ value: String(i) }); return l; }" +
                " document.createElement = function() { return {}; }; els.d_d = list(30); els.d_m = list(12); els.d_cb_tb = { value: '2025' }; els.d_tbTime = { value: '00:00' }; var tb = { value: '17.12.2026 10:30' };" +
                " (function() { dp_SelectDate(this, 'd_tbTime', 'd_d', 'd_m', 'd_cb_tb'); }).call(tb);" +
                " ddl_SelectedItem_Value(els.d_d) + '.' + ddl_SelectedItem_Value(els.d_m) + '.' + els.d_cb_tb.value + ' ' + els.d_tbTime.value + ' days:' + (els.d_d.options.length - 1)"));
        }

        [Fact]
        public void RichTextBoxTimer_CopiesTheEditorIntoItsTextBox()
        {
            // RichTextBox.ascx.cs's timer (other browsers than IE): setInterval(function() { var rtb = el('<frame>'); if (!el('<check box>').checked) rtb_Update(rtb); }, 1000)
            Assert.Equal("<p>Hello</p>", Node("els.rtb_lbl = { id: 'rtb_lbl', contentWindow: { document: { body: { innerHTML: '<p>Hello</p>' } } } }; els.rtb_tb = { value: '' }; els.rtb_chb = { checked: false };" +
                " var rtb = el('rtb_lbl'); if (!el('rtb_chb').checked) rtb_Update(rtb); els.rtb_tb.value"));
        }

        [Fact]
        public void HeadersChatPoll_ShowsTheMessageAndOpensTheReplyWindow()
        {
            // Header.aspx.cs's poll for a remote user, Chat.aspx's answer, then the reply window's chat_MarkAsRead(opener's lblChat, <sender>)
            Assert.Equal("Chat.aspx|Message from alice (Alice Smith)|RichComment.aspx?id=3&loginname=alice&fullname=Alice%20Smith&reply=1|none",
                Node("var urls = []; window.XMLHttpRequest = XMLHttpRequest = function() { this.open = function(m, url) { urls.push(url); }; this.send = function() { this.readyState = 4; this.status = 200;" +
                " this.responseText = '<html><body>3[*9*]alice[*9*]Alice Smith<p><b><nobr>Message from alice (Alice Smith) 10:07</nobr></b></p>Lunch?</body></html>'; this.onreadystatechange(); }; };" +
                " document.createElement = function() { return { style: {}, textContent: '' }; }; setInterval = function(f) { f(); };" +
                " els.lblChat = { childNodes: [], style: {}, appendChild: function(o) { this.childNodes.push(o); }, removeChild: function(o) { this.childNodes.splice(this.childNodes.indexOf(o), 1); } };" +
                " chat_Title = 'Message from @'; setInterval(function() { loadUrl('Chat.aspx', 'chat_Init'); }, 10000); var link = els.lblChat.childNodes[0]; link.onclick();" +
                " chat_MarkAsRead(els.lblChat, 3); [urls[0], link.textContent, opened[0], els.lblChat.style.display].join('|')"));
        }
    }
}
