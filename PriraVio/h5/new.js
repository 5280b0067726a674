// The steps of a new application from the package on, numbered from n: package, invoice and pick-up,
// payment, QR code, submitted, transfer (n + 5), and the service link.
function newSteps(n) {
    document.write(
        '<div id="step' + n + '" class="step" style="display:none"><h3>' + n + '. 产品</h3>\n' +
        '<label>产品包</label><select id="packageid" onchange="price()"></select><br>\n' +
        '<label>数量</label><input id="num" value="1" onchange="price()"><br>\n' +
        '<label>金额</label><input id="jine" readonly><br>\n' +
        '<button onclick="window.external.DownSqd()">下载申请单</button>\n' +
        '<button onclick="choose(\'01\', \'img01\', \'申请单\')">上传申请单</button><img id="img01" style="display:none"><br>\n' +
        '<button onclick="price(); window.external.SaveCp(fields([\'packageid\', \'num\', \'jine\']))">下一步</button>\n' +
        '</div>\n' +
        '\n' +
        '<div id="step' + (n + 1) + '" class="step" style="display:none"><h3>' + (n + 1) + '. 发票与领取</h3>\n' +
        invoiceFields +
        '<label>领取方式</label><select id="sendLx"><option value="2">现场领取</option><option value="1">邮寄</option></select><br>\n' +
        '<label>收件地址</label><input id="sendAddres"><br>\n' +
        '<div id="divTj"><button onclick="show(\'divTj\', 0); window.external.SaveFp(fields([\'needfp\', \'gmfMc\', \'gmfNssbh\', \'gmfDz\', \'gmfDh\', \'gmfYh\', \'gmfZh\', \'gmfDzyx\', \'sendLx\', \'sendAddres\']))">下一步</button></div>\n' +
        '</div>\n' +
        '\n' +
        '<div id="step' + (n + 2) + '" class="step" style="display:none"><h3>' + (n + 2) + '. 支付方式</h3>\n' +
        '<button onclick="showLayer(); window.external.CreateOrder(\'01\')">扫码支付</button>\n' +
        '<button onclick="showLayer(); window.external.GetTransferPay()">对公转账</button>\n' +
        '</div>\n' +
        '\n' +
        '<div id="step' + (n + 3) + '" class="step" style="display:none"><h3>' + (n + 3) + '. 扫码支付</h3>\n' +
        '<img id="qrcode" style="display:none"><br>\n' +
        '<button onclick="window.external.ReQrCode()">刷新二维码</button>\n' +
        '</div>\n' +
        '\n' +
        '<div id="step' + (n + 4) + '" class="step" style="display:none"><h3>完成</h3>订单已提交。</div>\n' +
        '\n' +
        '<div id="step' + (n + 5) + '" class="step" style="display:none"><h3>对公转账</h3>\n' +
        '<label>户名</label><span id="accountName"></span><br>\n' +
        '<label>账号</label><span id="accountNumber"></span><br>\n' +
        '<label>开户行</label><span id="bank"></span><br>\n' +
        '<button onclick="choose(\'31\', \'img31\', \'转账凭证\')">上传转账凭证</button><img id="img31" style="display:none"><br>\n' +
        '<button onclick="showLayer(); window.external.CreateOrder(\'09\')">提交订单</button>\n' +
        '</div>\n' +
        '\n' +
        '<div id="kfbox" style="display:none"><a href="#" onclick="window.external.OpenUrl(kf); return false">办理须知 / 联系客服</a></div>\n');
}
