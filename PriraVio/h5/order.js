// The order page of 订单办理 and of the reissue and change forms (apply.html, jlbl.html).
function $(id) { return document.getElementById(id); }
// The order the form loaded (OrderStr) with its documents; the seals are shown by the form itself.
function load() {
    var o = JSON.parse(window.external.OrderStr), names = ['orderid', 'cusname', 'cuszjhm', 'jbrName', 'jbrTelphone', 'packageName', 'jine'], i, f, img;
    document.title = window.external.AppTitle;
    for (i = 0; i < names.length; i++) $(names[i]).innerText = o[names[i]] == null ? '' : o[names[i]];
    for (i = 0; o.orderFiles && i < o.orderFiles.length; i++) {
        f = o.orderFiles[i];
        img = document.createElement('img');
        img.src = f.base64 == '1' ? 'data:image/png;base64,' + f.filePath : window.external.FileUrl + f.filePath;
        img.title = f.fileName;
        $('files').appendChild(img);
    }
    $('seal').style.display = window.external.IsShow ? '' : 'none';
}
function banLi(qr) {
    $('btns').style.display = 'none';
    window.external.BanLi(qr, $('bz').value);
    if (qr != '1' && !$('bz').value) $('btns').style.display = '';
}
function showSuccess() { $('main').style.display = 'none'; $('success').style.display = ''; }
// The page's body; extra is markup shown after the seal note.
function orderBody(extra) {
    document.write(
        '<div id="main">\n' +
        '<label>订单号</label><span id="orderid"></span><br>\n' +
        '<label>用户名称</label><span id="cusname"></span><br>\n' +
        '<label>证件号码</label><span id="cuszjhm"></span><br>\n' +
        '<label>经办人</label><span id="jbrName"></span> <span id="jbrTelphone"></span><br>\n' +
        '<label>产品包</label><span id="packageName"></span> <span id="jine"></span>元<br>\n' +
        '<div id="files"></div>\n' +
        '<div id="seal">签章见上方印模。</div>\n' +
        (extra || '') +
        '<label>退回说明</label><textarea id="bz"></textarea><br>\n' +
        '<div id="btns"><button onclick="banLi(\'1\')">审核通过并办理</button> <button onclick="banLi(\'2\')">退回</button></div>\n' +
        '</div>\n' +
        '<div id="success" style="display:none">办理成功。<button onclick="window.external.CloseForm()">关闭</button></div>\n');
}
window.onload = load;
