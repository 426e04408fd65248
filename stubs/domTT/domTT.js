// Stand-in for the domTT tooltip library (not served by any registry here): only the calls the
// web app makes. domTT_activate(owner, event, name, value, ...) shows a plain tooltip near the
// mouse (in the owner's form, so buttons of an element shown in it post back) with the options
// 'caption', 'content' (text or an element, shown inside the tip), 'x' and
// 'y' (where to put it) or 'offsetX' and 'offsetY' (from the mouse), 'styleClass', 'maxWidth',
// 'type' ('sticky' or 'velcro' keep it until domTT_deactivate) and 'closeAction' ('destroy'
// removes it); it returns the tooltip's id.
var domTT_tips = {}, domTT_count = 0;
function domTT_activate(owner, e, name, value) {
	e = e || window.event;
	var options = {};
	for (var i = 2; i + 1 < arguments.length; i += 2) options[arguments[i]] = arguments[i + 1];
	var id = owner.domTT_id;
	if (id == null) id = owner.domTT_id = 'domTT_' + (++domTT_count);
	var tip = document.getElementById(id);
	if (tip == null) {
		tip = document.createElement('div');
		tip.id = id;
		tip.style.position = 'absolute';
		tip.style.zIndex = 10000;
		for (var form = owner; form != null && form.tagName != 'FORM'; form = form.parentNode) ;
		(form || document.body).appendChild(tip);
	}
	tip.className = options.styleClass || 'domTT_Classic';
	if (options.maxWidth) tip.style.maxWidth = options.maxWidth + 'px';
	var content = options.content, caption = options.caption ? '<div class="caption">' + options.caption + '</div>' : '';
	if (content != null && content.nodeType == 1) {
		if (content.parentNode != tip) { tip.innerHTML = caption; tip.appendChild(content); }
		content.style.display = '';
	}
	else tip.innerHTML = caption + (content || '');
	var x = e.pageX != null ? e.pageX : e.clientX + document.body.scrollLeft, y = e.pageY != null ? e.pageY : e.clientY + document.body.scrollTop;
	tip.style.left = (options.x != null ? options.x : x + (options.offsetX != null ? options.offsetX : 12)) + 'px';
	tip.style.top = (options.y != null ? options.y : y + (options.offsetY != null ? options.offsetY : 12)) + 'px';
	tip.style.display = '';
	domTT_tips[id] = options;
	if (options.type != 'sticky' && options.type != 'velcro' && owner.addEventListener && !owner.domTT_out) {
		owner.domTT_out = true;
		owner.addEventListener('mouseout', function() { domTT_deactivate(owner.domTT_id); }, false);
	}
	return id;
}
function domTT_deactivate(id) {
	var tip = document.getElementById(id);
	if (tip == null || domTT_tips[id] == null) return;
	if (domTT_tips[id].closeAction == 'destroy') tip.parentNode.removeChild(tip);
	else tip.style.display = 'none';
	delete domTT_tips[id];
}
function domTT_isActive(id) {
	return id != null && domTT_tips[id] != null;
}
