// DravaTor.js: the client functions that the pages and the scripts emitted by the C# code call.
var docready = false, denyscroll = false, menuId = null, searchActivated = false;

// --- elements, events, sizes ---
function el(id) { return typeof(id) == 'string' ? document.getElementById(id) : id; }
function attachEvent2(o, type, listener) { if (o.addEventListener) { o.addEventListener(type, listener, false); return true; } if (o.attachEvent) return o.attachEvent('on' + type, listener); }
function cancelBubble2(e) { e = e || window.event; if (e) { e.cancelBubble = true; if (e.stopPropagation) e.stopPropagation(); } }
function returnValue2(e) { e = e || window.event; if (e) { e.returnValue = false; if (e.preventDefault) e.preventDefault(); } }
function srcElement2(e) { e = e || window.event; return e.target ? e.target : e.srcElement; }
function fireEvent2(o, type) { if (o == null) return; if (document.createEvent) { var e = document.createEvent('HTMLEvents'); e.initEvent(type, true, true); o.dispatchEvent(e); } else o.fireEvent('on' + type); }
function innerText2(o, text) { if (text === undefined) return o.textContent != null ? o.textContent : o.innerText; if (o.textContent !== undefined) o.textContent = text; else o.innerText = text; return text; }
function innerWidth2() { return window.innerWidth ? window.innerWidth : document.documentElement && document.documentElement.clientWidth ? document.documentElement.clientWidth : document.body.clientWidth; }
function innerHeight2() { return window.innerHeight ? window.innerHeight : document.documentElement && document.documentElement.clientHeight ? document.documentElement.clientHeight : document.body.clientHeight; }
function scrollLeft2(o) { if (o == null) o = window; return o.pageXOffset ? o.pageXOffset : o.document.documentElement && o.document.documentElement.scrollLeft ? o.document.documentElement.scrollLeft : o.document.body && o.document.body.scrollLeft ? o.document.body.scrollLeft : 0; }
function scrollTop2(o) { if (o == null) o = window; return o.pageYOffset ? o.pageYOffset : o.document.documentElement && o.document.documentElement.scrollTop ? o.document.documentElement.scrollTop : o.document.body && o.document.body.scrollTop ? o.document.body.scrollTop : 0; }
function offsetLeft2(o) { var n = 0; while (o != null) { n += o.offsetLeft; o = o.offsetParent; } return n; }
function offsetTop2(o, bottom) { var n = bottom ? o.offsetHeight : 0; while (o != null) { n += o.offsetTop; o = o.offsetParent; } return n; }
function jsOffsetTop(o) { return offsetTop2(o); }
function jsMarginTop() { return jsN(document.body.topMargin || (window.getComputedStyle ? getComputedStyle(document.body, null).marginTop : 0)); }
function scrollUrl2() { return '&sx=' + scrollLeft2() + '&sy=' + scrollTop2(); }

// --- values ---
function jsDisplay(visible) { return visible ? '' : 'none'; }
function jsVisibility(visible) { return visible ? 'visible' : 'hidden'; }
function jsN(s) { var n = parseInt(s, 10); return isNaN(n) ? 0 : n; }
function jsNumber(s) { var n = parseFloat(String(s).replace(/\s/g, '').replace(',', '.')); return isNaN(n) ? 0 : n; }
function ZInt(n) { n = jsN(n); return (n < 10 ? '0' : '') + n; }
function Hex(o) { var n = Math.max(0, Math.min(255, jsN(o != null && o.value !== undefined ? o.value : o))), s = n.toString(16); return s.length == 1 ? '0' + s : s; }
function Color2Hex(s) { s = String(s).replace(/\s/g, ''); var a = s.split(/[,;]/); if (a.length == 3) return '#' + Hex(a[0]) + Hex(a[1]) + Hex(a[2]); return /^[0-9a-f]{6}$/i.test(s) ? '#' + s : s; }
function replaceAll(s, from, to) { return String(s).split(from).join(to); }
function urlEncode(s) { return encodeURIComponent(s); }
function queryString(name, url) { if (url == null) url = location.href; var i = url.indexOf('?'); if (i == -1) return ''; var a = url.substring(i + 1).split('#')[0].split('&'); for (i = 0; i < a.length; i++) { var p = a[i].split('='); if (p[0].toLowerCase() == name.toLowerCase()) return p.length > 1 ? decodeURIComponent(p[1].replace(/\+/g, ' ')) : ''; } return ''; }
function jsFullName(title, name, surname) { var a = [], o = [title, name, surname]; for (var i = 0; i < 3; i++) if (o[i] != null && o[i].value != '') a.push(o[i].value); return a.join(' '); }
function jsUserInGroup(groups, group) { if (groups == '') return false; var p = groups.split(';'), ids = p[0].split(','), names = p.length > 1 ? p[1].split(',') : []; for (var i = 0; i < ids.length; i++) if (ids[i] == String(group) || names[i] == group) return true; return false; }

// --- dates and times (d.m.yyyy, as the user's date format writes them) ---
function Str2Date(s) { var a = String(s).match(/\d+/g); if (a == null || a.length < 3) return null; var d = a[0].length == 4 ? new Date(a[0], a[1] - 1, a[2]) : new Date(a[2] < 100 ? 2000 + jsN(a[2]) : a[2], a[1] - 1, a[0]); if (a.length > 4) d.setHours(jsN(a[3]), jsN(a[4])); return d; }
function InsertTime(tb) { var d = new Date(); tb.value = ZInt(d.getHours()) + ':' + ZInt(d.getMinutes()); }
function tb_Time(tb) { var s = tb.value.replace(/\s/g, ''), a = s.match(/\d+/g); if (a == null) { tb.value = ''; return; } if (a.length == 1 && a[0].length > 2) a = [a[0].substring(0, a[0].length - 2), a[0].substring(a[0].length - 2)]; tb.value = ZInt(a[0]) + ':' + ZInt(a.length > 1 ? a[1] : 0); }
function tb_Date(tb, month, year) { var a = tb.value.match(/\d+/g); if (a == null) return; if (a.length == 1) a.push(month); if (a.length == 2) a.push(year); tb.value = jsN(a[0]) + '.' + jsN(a[1]) + '.' + a[2]; }
function tb_PSC(tb) { var s = tb.value.replace(/\s/g, ''); if (/^\d{5}$/.test(s)) tb.value = s.substring(0, 3) + ' ' + s.substring(3); }
function tb_Url(tb) { var s = tb.value.replace(/^\s+|\s+$/g, ''); if (s != '' && !/^[a-z]+:/i.test(s)) s = 'http://' + s; tb.value = s; }
function jsMeasureWorkDays(from, to) {
	from = typeof(from) == 'object' && from != null && from.value !== undefined ? Str2Date(from.value) : Str2Date(from); to = typeof(to) == 'object' && to != null && to.value !== undefined ? Str2Date(to.value) : Str2Date(to);
	if (from == null || to == null) return 0; var n = 0, d = new Date(from.getFullYear(), from.getMonth(), from.getDate());
	while (d <= to) { var s = d.getDate() + '.' + (d.getMonth() + 1) + '.' + d.getFullYear(), w = d.getDay(); if (w != 0 && w != 6) { if (typeof(holidays1) != 'undefined' && dp_InArray(holidays1, d)) ; else if (typeof(holidays2) != 'undefined' && dp_InArray(holidays2, d)) n += 0.5; else n++; } d.setDate(d.getDate() + 1); }
	return n;
}
function dp_InArray(a, d) { for (var i = 0; i < a.length; i++) { var d2 = Str2Date(a[i]); if (d2 != null && d2.getTime() == d.getTime()) return true; } return false; }
function dp_FillDays(ddlDay, day, month, year) { ddlDay = el(ddlDay); if (day == null) day = jsN(ddl_SelectedItem_Value(ddlDay)); var n = new Date(year, jsN(month), 0).getDate(); if (jsN(month) == 0) n = 31; while (ddlDay.options.length > n + 1) ddlDay.options[ddlDay.options.length - 1] = null; while (ddlDay.options.length < n + 1) { var o = ddl_AddOption(ddlDay, ddlDay.options.length); o.value = o.text = ddlDay.options.length - 1; } if (day > n) day = n; ddl_SelectValue(ddlDay, String(day)); }
function dp_SelectDate(tb, tbTime, ddlDay, ddlMonth, cbYear) { var s = el(tb).value, date = Str2Date(s), time = /(\d+):(\d+)/.exec(s); if (date == null) return; el(cbYear).value = date.getFullYear(); ddl_SelectValue(el(ddlMonth), String(date.getMonth() + 1)); dp_FillDays(ddlDay, date.getDate(), date.getMonth() + 1, date.getFullYear()); if (tbTime != null && time != null) el(tbTime).value = ZInt(time[1]) + ':' + ZInt(time[2]); }
function dp_Change(tb, tbTime, ddlDay, ddlMonth, cbYear) { tb = el(tb); var d = el(ddlDay), m = el(ddlMonth), y = el(cbYear); if (d == null || m == null || y == null) return; var day = jsN(ddl_SelectedItem_Value(d)), month = jsN(ddl_SelectedItem_Value(m)), year = Math.round(jsNumber(y.value)); tb.value = day == 0 || month == 0 ? '' : day + '.' + month + '.' + (year < 1900 ? new Date().getFullYear() : year); }

// --- windows ---
function jsOpen(url, features, p2) { if (features == null) features = 'width = 800, height = 600, status = no, resizable = yes, scrollbars = yes'; if (p2 != null) features += ', ' + p2; var w = window.open(url, '_blank', features); if (w != null && w.focus) w.focus(); return w; }
function jsOpenDialog(url) { if (window.showModalDialog) return window.showModalDialog(url, window, 'dialogWidth: 400px; dialogHeight: 200px; status: no'); jsOpen(url, 'width = 400, height = 200'); return null; }
function jsResizeWindow(width, height, left, right, top, bottom) { if (window.opener == null && window == top) return; try { window.resizeBy(width + left + right - innerWidth2(), height + top + bottom - innerHeight2()); } catch (e) {} }
function jsRefresh(w) { if (w == null) w = window; w.location.replace(w.location.href.split('#')[0]); }
function jsWait(url, text) { if (document.body) document.body.style.cursor = 'wait'; if (text != null) window.status = text; if (url != null) location = url; return false; }
function jsWait2(url) { if (document.body) document.body.style.cursor = 'wait'; if (url != null) location = url; return true; }
function loadUrl(url, callback) { var x = window.XMLHttpRequest ? new XMLHttpRequest() : new ActiveXObject('Microsoft.XMLHTTP'), args = Array.prototype.slice.call(arguments, 2); if (callback != null) x.onreadystatechange = function() { if (x.readyState == 4 && x.status == 200) eval(callback).apply(null, [x.responseText].concat(args)); }; x.open('GET', url, true); x.send(null); return x; }
function exitForm() { return window.confirmExit == null || confirm2(window.confirmExit); }
function alert2(msg, type) { alert(msg); }
function confirm2(msg) { return confirm(msg); }
function copyToClipboard(s, msg) { if (window.clipboardData) window.clipboardData.setData('Text', s); else if (navigator.clipboard) navigator.clipboard.writeText(s); else prompt(msg, s); }
function map_Open(o, address, e) { cancelBubble2(e); jsOpen('http://maps.google.cz/maps?q=' + urlEncode(address)); }
function ic_Open(o, ic, dic, e) { cancelBubble2(e); jsOpen('http://wwwinfo.mfcr.cz/cgi-bin/ares/ares_es.cgi?ico=' + urlEncode(ic.replace(/\s/g, '')) + '&xml=1'); }
function chat_Init(s) {
	var a = String(s).replace(/<\/?(html|body)>/gi, '').split('[*9*]'), lbl = el('lblChat'); if (a.length < 3 || lbl == null) return;
	var id = jsN(a[0]), i = a[2].indexOf('<p>'), fullName = a[2].substring(0, i), o = document.createElement('a');
	chat_MarkAsRead(lbl, id); o.chat = id; o.href = 'javascript:'; o.className = 'l'; o.title = a[2].substring(i).replace(/<[^>]*>/g, ' ').replace(/\s+/g, ' ');
	innerText2(o, chat_Title.replace('@', fullName == a[1] ? fullName : a[1] + ' (' + fullName + ')'));
	o.onclick = function() { jsOpen('RichComment.aspx?id=' + id + '&loginname=' + urlEncode(a[1]) + '&fullname=' + urlEncode(fullName) + '&reply=1'); return false; };
	lbl.appendChild(o); lbl.style.display = '';
}
function chat_MarkAsRead(lbl, id) { if (lbl == null) return; for (var i = lbl.childNodes.length - 1; i >= 0; i--) if (lbl.childNodes[i].chat == id) lbl.removeChild(lbl.childNodes[i]); lbl.style.display = jsDisplay(lbl.childNodes.length != 0); }

// --- images ---
function newImage(src) { var im = new Image(); im.src = src; return im; }
function imsrc(o, im) { if (im != null) o.src = im.src; }
function form_Images(dots, formControls) { window.imPlus = newImage(dots + 'Images/Plus.gif'); window.im41 = newImage(dots + 'Images/DatePicker.gif'); window.im42 = newImage(dots + 'Images/DatePicker_Over.gif'); window.im43 = newImage(dots + 'Images/DatePicker_Down.gif'); }
function rtb_Images(dots) { window.rtbImages = dots + 'Images/RichTextBox/'; }
function hsb_Images(root) { window.hsbImages = root + 'Images/'; }
function tab_Images(path) { window.tabImages = path; }
function glov(o) { o.src = o.src.replace('Glass.gif', 'Glass_Over.gif'); }
function glou(o) { o.src = o.src.replace('Glass_Over.gif', 'Glass.gif'); }

// --- hover styles of menus, trees and rows ---
function miov(o) { o.className2 = o.className; o.className += ' Over'; }
function miou(o) { if (o.className2 != null) o.className = o.className2; }
function mido(o, e) { o.style.position = 'relative'; o.style.top = '1px'; }
function miup(o) { o.style.top = ''; }
function mtov(o, size) { o.className += ' Over'; }
function mtou(o, e, size) { o.className = o.className.replace(/ Over/g, ''); }
function prov(o, edit) { o.bg = o.style.backgroundColor; o.style.backgroundColor = '#e6e6e6'; if (edit) o.style.cursor = 'pointer'; }
function prou(o, edit) { o.style.backgroundColor = o.bg != null ? o.bg : ''; }
function gfc_ov(o, e) { o.style.cursor = 'pointer'; }
function micl2(id, im) { var t = el(id), show = t.style.display == 'none'; t.style.display = jsDisplay(show); if (im != null) im.src = im.src.replace(show ? 'Plus' : 'Minus', show ? 'Minus' : 'Plus'); }
function miclt(t, im) { micl2(t, im); }
function dg_ShowGrid(dg, color) { for (var i = 0; i < dg.rows.length; i++) for (var j = 0; j < dg.rows[i].cells.length; j++) dg.rows[i].cells[j].style.border = '1px solid ' + color; }
function dg_Load(id, leftPadding) { dg_Scroll(id, leftPadding); }
function dg_Scroll(id, leftPadding) { var o = el(id + '_h'); if (o != null) o.style.marginLeft = (leftPadding - scrollLeft2()) + 'px'; }
function p_Format(table, p) { if (table != null && p != null) p.style.width = table.offsetWidth + 'px'; }
function c_Format(c, month, today) { var cells = c.getElementsByTagName('td'); for (var i = 0; i < cells.length; i++) if (today != '0' && innerText2(cells[i]) == today) cells[i].style.fontWeight = 'bold'; }
function c_Format2(c, text, date) { c.title = text + ' ' + date; }
function form_ExtendTables(width, tables) { for (var i = 0; i < tables.length; i++) { var t = el(tables[i]); if (t != null && t.offsetWidth < width) t.style.width = width + 'px'; } }
function jsParentRow(o, n) { while (o != null && (o.tagName != 'TR' || --n > 0)) o = o.parentNode; return o; }
function qb_ParentRow(o, n) { return jsParentRow(o, n); }
function chb_Display(cb, rows) { var t = jsParentRow(cb, 1), show = cb.checked; if (t == null) return; t = t.parentNode; var i = t.rows ? jsN(jsParentRow(cb, 1).rowIndex) + 1 : 0; for (var k = 0; k < (rows || 0) && t.rows && i + k < t.rows.length; k++) t.rows[i + k].style.display = jsDisplay(show); }

// --- tabs ---
function ht_Click(table, i, hf, tables, buttonTable, main) { hf.value = i; for (var k = 0; k < tables.length; k++) if (tables[k] != null) tables[k].style.display = jsDisplay(k == i); if (buttonTable != null) for (var k = 0; k < buttonTable.rows[0].cells.length - 1; k++) buttonTable.rows[0].cells[k].style.display = jsDisplay(k == i); var cells = table.rows[1].cells; for (var k = 1; k < cells.length; k += 2) cells[k].className = (k - 1) / 2 == i ? 'TabOn' : 'TabOff'; if (docready && window.lo) setTimeout('lo();', 1); return false; }
function ht_Over(table, i, hf, count) { if (jsN(hf.value) != i) table.rows[1].cells[1 + i * 2].className = 'TabOver'; }
function ht_Out(table, i, hf, count) { if (jsN(hf.value) != i) table.rows[1].cells[1 + i * 2].className = 'TabOff'; }

// --- trees (rows with their level in attribute "level") ---
function tr_Click(o, e) { cancelBubble2(e); var t = o.parentNode, level = jsN(o.getAttribute('level')), show = null; for (var i = o.rowIndex + 1; i < t.rows.length; i++) { var l = jsN(t.rows[i].getAttribute('level')); if (l <= level) break; if (show == null) show = t.rows[i].style.display == 'none'; if (!show || l == level + 1) t.rows[i].style.display = jsDisplay(show); } }
function tr_Down(o, e) { document.trSelected = o; }
function tr_Back(l) { if (l.rows && l.index > 0) l.index--; }
function tr_Next(l, e) { if (l.rows && l.index < l.rows.length - 1) l.index++; }
function tr_Roll(l, e) { if (l.rows) l.index = 0; }
function tr_CheckMove(l, direction) { return document.trSelected != null; }

// --- drag and drop of rows and tables (attribute "ddid") ---
function dd_Down(o, e, objects) { document.ddmo = o; document.ddmi = null; var up = function(e2) { document.onmouseup = null; var t = srcElement2(e2); while (t != null && (t.getAttribute == null || t.getAttribute('ddid') == null)) t = t.parentNode; if (t != null && t != o) { document.ddmi = t.getAttribute('ddid'); dd_Post(o, t); } }; document.onmouseup = up; }
function dd_Post(o, t) { var inputs = document.getElementsByTagName('input'), bt = null; for (var i = 0; i < inputs.length; i++) { var id = inputs[i].id; if (/hfMovingItem$/.test(id)) inputs[i].value = o.getAttribute('ddid'); else if (/hfActiveItem$/.test(id)) inputs[i].value = t.getAttribute('ddid'); else if (/hfCommand$/.test(id)) inputs[i].value = o.getAttribute('Command') || ''; else if (/_Button$/.test(id)) bt = inputs[i]; } if (bt != null) bt.click(); }
function dd_Click(table) { if (table != null) table.style.cursor = 'move'; }

// --- lists: drop-down lists, list boxes and radio lists ---
function ddl_SelectedItem_Value(ddl) { ddl = el(ddl); return ddl.selectedIndex == -1 ? '' : ddl.options[ddl.selectedIndex].value; }
function ddl_SelectedItem_Text(ddl) { ddl = el(ddl); return ddl.selectedIndex == -1 ? '' : innerText2(ddl.options[ddl.selectedIndex]); }
function ddl_SelectValue(ddl, value) { for (var i = 0; i < ddl.options.length; i++) if (ddl.options[i].value == value) { ddl.selectedIndex = i; return true; } return false; }
function ddl_SelectText(ddl, text) { for (var i = 0; i < ddl.options.length; i++) if (innerText2(ddl.options[i]) == text) { ddl.selectedIndex = i; return true; } return false; }
function ddl_AddOption(ddl, index) { var o = document.createElement('option'); ddl.insertBefore(o, index < ddl.options.length ? ddl.options[index] : null); return o; }
function ddl_Copy(from, to) { var v = to.options.length == 0 && to.getAttribute('sv') != null ? to.getAttribute('sv') : ddl_SelectedItem_Value(to); to.options.length = 0; for (var i = 0; i < from.options.length; i++) { var o = ddl_AddOption(to, i); o.value = from.options[i].value; innerText2(o, innerText2(from.options[i])); } ddl_SelectValue(to, v); }
function ddl_Copy2(items, to) { if (to == null) return; to.options.length = 0; for (var i = 0; i + 1 < items.length; i += 2) { var o = ddl_AddOption(to, to.options.length); innerText2(o, items[i]); o.value = items[i + 1]; } var v = to.getAttribute('sv'); if (v != null) ddl_SelectValue(to, v); }
function ddl_Init(ddl) { ddl.initialized = true; }
function ddl_MinSize(ddl) { if (ddl != null) ddl.style.width = ''; }
function ddl_KeyPress(ddl, e) { e = e || window.event; if (e.keyCode == 13) { fireEvent2(ddl, 'change'); return false; } return true; }
function ddl_Fill(ddl, ids, names, keep) { var v = ddl_SelectedItem_Value(ddl); ddl.options.length = 0; if (ids != null && ids != '') { ids = ids.split(';'); names = names.split(';'); for (var i = 0; i < ids.length; i++) { var o = ddl_AddOption(ddl, ddl.options.length); o.value = ids[i]; innerText2(o, names[i]); } } if (!ddl_SelectValue(ddl, v) && ddl.options.length != 0 && !ddl.multiple) ddl.selectedIndex = 0; }
function ddl_Filter(parent, child, keys, ids, names) { var v = ddl_SelectedItem_Value(parent); for (var i = 0; i < keys.length; i++) if (keys[i] == v) { ddl_Fill(child, ids[i], names[i]); return; } ddl_Fill(child, null, null); }
function jsFilterApps_FormPicker(ddlAppGroups, ddlApps, ddlForms, bt) { ddl_Filter(ddlAppGroups, ddlApps, jsAppGroup, jsAppsID, jsAppsName); jsFilterTables_FormPicker(ddlApps, ddlForms, bt); }
function jsFilterTables_FormPicker(ddlApps, ddlForms, bt) { ddl_Filter(ddlApps, ddlForms, jsApp, jsTablesID, jsTablesName); if (bt != null) { bt.disabled = ddlForms.options.length == 0; bt.style.visibility = jsVisibility(!bt.disabled); } }
function jsFilterApps_CategoryPicker(ddlAppGroups, ddlApps, ddlCategories) { ddl_Filter(ddlAppGroups, ddlApps, jsAppGroup, jsAppsID, jsAppsName); if (ddlCategories != null) jsFilterCategories_CategoryPicker(ddlApps, ddlCategories); }
function jsFilterCategories_CategoryPicker(ddlApps, ddlCategories) { ddl_Filter(ddlApps, ddlCategories, jsApp, jsCategoriesID, jsCategoriesName); }
function jsFilterApps_ViewPagePicker(lbAppGroups, lbApps, lbViewPages, lbViewFields, lbSelected) { ddl_Filter(lbAppGroups, lbApps, jsAppGroup, jsAppsID, jsAppsName); jsFilterViewPages_ViewPagePicker(lbApps, lbViewPages, lbViewFields, lbSelected); }
function jsFilterViewPages_ViewPagePicker(lbApps, lbViewPages, lbViewFields, lbSelected) { ddl_Filter(lbApps, lbViewPages, jsApp, jsViewPagesID, jsViewPagesName); if (lbViewFields != null) jsFilterViewFields_ViewFieldPicker(lbViewPages, lbViewFields, lbSelected); else lb_Items_Exclude(lbViewPages, lbSelected); }
function jsFilterViewFields_ViewFieldPicker(lbViewPages, lbViewFields, lbSelected) { ddl_Filter(lbViewPages, lbViewFields, jsViewPage, jsViewFieldsID, jsViewFieldsName); lb_Items_Exclude(lbViewFields, lbSelected); }
function lb_Items_Exclude(lb, selected) { if (selected == null) return; for (var i = lb.options.length - 1; i >= 0; i--) for (var j = 0; j < selected.options.length; j++) if (selected.options[j].value == lb.options[i].value) { lb.options[i] = null; break; } }
function lb_Items_JoinValues(lb) { var a = []; for (var i = 0; i < lb.options.length; i++) a.push(lb.options[i].value); return a.join('[*VS*]'); }
function lb_Items_JoinTexts(lb) { var a = []; for (var i = 0; i < lb.options.length; i++) a.push(innerText2(lb.options[i])); return a.join('[*VS*]'); }
function lb_Items_Delete(lb) { for (var i = lb.options.length - 1; i >= 0; i--) if (lb.options[i].selected) lb.options[i] = null; }
function lb_Items_Move(from, to, column2, back, all) { var moved = false; for (var i = 0; i < from.options.length; i++) if (from.options[i].selected) { var o = from.options[i]; from.options[i--] = null; if (!back || all == null || ddl_HasValue(all, o.value)) { o.selected = false; to.appendChild(o); } moved = true; } return moved; }
function ddl_HasValue(ddl, value) { for (var i = 0; i < ddl.options.length; i++) if (ddl.options[i].value == value) return true; return false; }
function lb_Items_MoveUp(lb) { for (var i = 1; i < lb.options.length; i++) if (lb.options[i].selected && !lb.options[i - 1].selected) lb.insertBefore(lb.options[i], lb.options[i - 1]); }
function lb_Items_MoveDown(lb) { for (var i = lb.options.length - 2; i >= 0; i--) if (lb.options[i].selected && !lb.options[i + 1].selected) lb.insertBefore(lb.options[i + 1], lb.options[i]); }
function lb_Items_Text(o, text) { var m = /^<b>(.*)<\/b>$/.exec(text); if (m != null) { o.style.fontWeight = 'bold'; text = m[1]; } innerText2(o, text); }
function lb_Items_Load(lb1, a, lb2, b, tb, all, allowNonExisting, column2) { if (lb1 != null) lb1.options.length = 0; lb2.options.length = 0; var values = tb.value == '' ? [] : tb.value.split('[*VS*]'); for (var i = 0; i < all.options.length; i++) { var o = all.options[i], selected = false; for (var j = 0; j < values.length; j++) if (values[j] == o.value) selected = true; if (!selected && lb1 != null) { var o1 = ddl_AddOption(lb1, lb1.options.length); o1.value = o.value; lb_Items_Text(o1, innerText2(o)); } } for (var j = 0; j < values.length; j++) { var text = null; for (var i = 0; i < all.options.length; i++) if (all.options[i].value == values[j]) text = innerText2(all.options[i]); if (text == null && !allowNonExisting) continue; var o2 = ddl_AddOption(lb2, lb2.options.length); o2.value = values[j]; lb_Items_Text(o2, text == null ? values[j] : text); } }
function rbl_Inputs(rbl) { return el(rbl).getElementsByTagName('input'); }
function rbl_SelectedIndex(rbl) { var a = rbl_Inputs(rbl); for (var i = 0; i < a.length; i++) if (a[i].checked) return i; return -1; }
function rbl_SelectedItem_Value(rbl) { var a = rbl_Inputs(rbl); for (var i = 0; i < a.length; i++) if (a[i].checked) return a[i].value; return ''; }
function rbl_SelectValue(rbl, value) { var a = rbl_Inputs(rbl); for (var i = 0; i < a.length; i++) a[i].checked = a[i].value == value; }
function rbl_Enable(rbl) { var a = rbl_Inputs(rbl); rbl.disabled = false; for (var i = 0; i < a.length; i++) a[i].disabled = false; }

// --- filters of the grids and pickers: options come from Filters.aspx ---
function ddl_InitAjax(ddl, did, qid, cid, n, gcid, type, dg, text) { if (ddl.ajax) return; ddl.ajax = true; var x = new XMLHttpRequest(), v = ddl_SelectedItem_Value(ddl); x.open('GET', 'Filters.aspx?' + (did != 0 ? 'did=' + did : 'qid=' + qid) + '&cid=' + cid + '&gcid=' + gcid + '&type=' + type + '&condition=', false); x.send(null); var s = x.responseText, i = s.indexOf('\r\n'); if (i != -1 && s.indexOf('<OPTION') != -1) { ddl.innerHTML = s.substring(i + 2).replace('</SELECT>', ''); ddl_SelectValue(ddl, v); } }
function ddl_Change(ddl, did, qid, cid, n, gcid, type, dg, text) { if (ddl_SelectedItem_Value(ddl) != '[*search*]') return false; var s = prompt(text, ''); if (s == null || s == '') { ddl.selectedIndex = 0; return true; } ddl.searchText = s; return false; }
function ddl_ajaxSearch3(o, value) { var ddl = o.ddl || null; if (ddl != null && !ddl_SelectValue(ddl, value)) { var op = ddl_AddOption(ddl, ddl.options.length); op.value = value; innerText2(op, innerText2(o)); op.selected = true; } if (ddl != null) fireEvent2(ddl, 'change'); return false; }
function jsFilter(o, query, column) { return o.value != o.defaultValue; }
function jsInitFilter(o) { o.defaultValue = o.value; }

// --- text boxes, combo boxes and rich text boxes ---
function ta_Insert(ta, text) { if (ta.selectionStart != null) { var s = ta.selectionStart; ta.value = ta.value.substring(0, s) + text + ta.value.substring(ta.selectionEnd); ta.selectionStart = ta.selectionEnd = s + text.length; } else if (document.selection) document.selection.createRange().text = text; else ta.value += text; }
function tb_Load(tb, tb2, width, fontFamily, fontSize) { tb = el(tb); tb2 = el(tb2); if (tb == null || tb2 == null) return; if (width) tb2.style.width = width + 'px'; if (fontFamily) tb2.style.fontFamily = fontFamily; if (fontSize) tb2.style.fontSize = fontSize; }
function cb_Load(tb, ddl) { tb = el(tb); ddl = el(ddl); if (tb != null && ddl != null) tb.style.width = Math.max(ddl.offsetWidth - 18, 20) + 'px'; }
function control_GetValue(o) { if (o == null) return ''; if (o.type == 'checkbox') return o.checked; if (o.tagName == 'SELECT') return ddl_SelectedItem_Value(o); return o.value; }
function control_SetValue(o, value) { if (o == null) return; if (o.type == 'checkbox') o.checked = value; else if (o.tagName == 'SELECT') ddl_SelectValue(o, value); else o.value = value; fireEvent2(o, 'change'); }
function rtb_Insert(rtb, html) { rtb = el(rtb); var w = rtb.contentWindow; if (w != null) { w.focus(); w.document.execCommand('insertHTML', false, html); } else rtb.innerHTML += html; rtb.Update = true; }
function rtb_KeyDown(id, e) { el(id).Update = true; return true; }
function rtb_Update(rtb) { var tb = el(rtb.id.replace(/lbl$/, 'tb')); if (tb != null && rtb.contentWindow != null) { tb.value = rtb.contentWindow.document.body.innerHTML; rtb.Update = false; } }
