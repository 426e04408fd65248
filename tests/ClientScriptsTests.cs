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
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "host/start.sh")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            string file = Path.Combine(dir, "012_DravaTor/src/DravaTor/DravaTor.js");
            string prelude = "var vm = require('vm'), opened = [], els = {}; var window = { open: function(url, name, features) { opened.push(url); return {}; } };" +
                " var document = { getElementById: function(id) { return els[id]; } }; var ctx = vm.createContext({ window: window, document: document, opened: opened, els: els });" +
                " vm.runInContext(require('fs').readFileSync(process.argv[1], 'utf8'), ctx); ctx.open = window.open; console.log(vm.runInContext(process.argv[2], ctx));";
            var p = Process.Start(new ProcessStartInfo("node", "-e \"" + prelude.Replace("\"", "\\\"") + "\" \"" + file + "\" \"" + script.Replace("\"", "\\\"") + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
            p.WaitForExit();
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
    }
}
