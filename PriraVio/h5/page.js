// Shared by the business pages: steps (div stepN), the loading layer, pictures, the package list,
// the invoice step, payment (QR polling, transfer) and the end of the job. The form calls these
// through InvokeScript; the pages' buttons call the form through window.external.
var cur = 1, dingshi = null, kf = '', pkgs = [];

function $(id) { return document.getElementById(id); }
function val(id) { var e = $(id); return !e ? '' : e.value != null ? e.value : e.innerText; }
function put(id, s) {
    var e = $(id);
    if (!e) return;
    if (s == null) s = '';
    if (/^(INPUT|SELECT|TEXTAREA)$/.test(e.tagName)) e.value = s; else e.innerText = s;
}
function show(id, on) { var e = $(id); if (e) e.style.display = on ? '' : 'none'; }
function parse(s) { return s ? JSON.parse(s) : null; }
function fill(o) { var k; for (k in o) put(k, o[k]); }
// The fields named (ids are the OrderEntity's names), added to o, as JSON.
function fields(names, o) {
    var i;
    o = o || {};
    for (i = 0; i < names.length; i++) o[names[i]] = val(names[i]);
    return JSON.stringify(o);
}

function showStep(n) { show('step' + cur, 0); cur = n; show('step' + n, 1); }
function activeStep(n) { showStep(cur + n); }
function hideStep(n) { show('step' + n, 0); }
function showLayer() { show('layer', 1); }
function closeLayer() { show('layer', 0); }
function showLoading() { showLayer(); }
function showdiv(id) { show(id, 1); }

function choose(code, id, title) { window.external.ChooseImg(code, id, title, 800); }
function showImg(id, path) {
    var e = $(id);
    if (!e) return;
    e.src = !path ? '' : /^(\w+:\/\/|data:)/.test(path) ? path : 'file:///' + path;
    show(id, path);
}
function showCardInfo(name, num) { put('jbrName', name); put('jbrCardNo', num); }
function showYyzzInfo(name, num) { put('cusname', name); put('cuszjhm', num); }
function itemId() { var o = parse(window.external.ItemStr); return o ? o.id : ''; }

function getPackageList() {
    var s = $('packageid'), i, o;
    pkgs = parse(window.external.PackageListStr) || [];
    s.options.length = 0;
    for (i = 0; i < pkgs.length; i++) {
        o = document.createElement('option');
        o.value = pkgs[i].id + '@' + pkgs[i].year;
        o.text = pkgs[i].name + ' (' + pkgs[i].price + '元)';
        s.options.add(o);
    }
    price();
}
function clearPackageList() { pkgs = []; $('packageid').options.length = 0; price(); }
function price() {
    var i = $('packageid').selectedIndex, n = parseInt(val('num'), 10) || 1;
    put('jine', i < 0 ? '0' : String(parseFloat(pkgs[i].price) * n));
}
function getFpInfo(custype) {
    put('gmfMc', val('cusname') || val('jbrName'));
    if (custype == '01') put('gmfNssbh', val('cuszjhm'));
}

function showQrCode(url) {
    showImg('qrcode', url);
    clearDingshi();
    dingshi = setInterval(function () { window.external.IsPay(); }, 3000);
}
function clearDingshi() { if (dingshi) clearInterval(dingshi); dingshi = null; }
function showTransfer(str) { fill(parse(str)); showStep(tstep); }
function showkf(url) { kf = url; show('kfbox', 1); }
function payBack(url) { clearDingshi(); showkf(url); activeStep(1); }
function showKfInfo(url) { closeLayer(); showkf(url); showStep(10); }
function showSuccess() { closeLayer(); show('step' + cur, 0); show('success', 1); }

// The invoice fields of the invoice step that pay.js and new.js write.
var invoiceFields =
    '<label>开具发票</label><select id="needfp"><option value="1">是</option><option value="2">否</option></select><br>\n' +
    '<label>发票抬头</label><input id="gmfMc"><br>\n' +
    '<label>纳税人识别号</label><input id="gmfNssbh"><br>\n' +
    '<label>地址</label><input id="gmfDz"> <label>电话</label><input id="gmfDh"><br>\n' +
    '<label>开户行</label><input id="gmfYh"> <label>账号</label><input id="gmfZh"><br>\n' +
    '<label>接收邮箱</label><input id="gmfDzyx"><br>\n';
