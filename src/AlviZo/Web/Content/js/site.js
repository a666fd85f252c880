// AlviZo SRM page helpers: Ajax with the anti-forgery token, grids with paging, forms and messages.
var srm = {
    token: function () {
        var e = document.getElementsByName("__RequestVerificationToken")[0];
        return e ? e.value : "";
    },
    val: function (id) { return document.getElementById(id).value; },
    param: function (data) {
        var parts = [];
        for (var k in data) if (data[k] !== undefined && data[k] !== null)
            parts.push(encodeURIComponent(k) + "=" + encodeURIComponent(data[k]));
        return parts.join("&");
    },
    ajax: function (method, url, data, callback) {
        var xhr = new XMLHttpRequest(), body = srm.param(data || {});
        if (method == "GET" && body) { url += (url.indexOf("?") < 0 ? "?" : "&") + body; body = null; }
        xhr.open(method, url, true);
        xhr.setRequestHeader("X-Requested-With", "XMLHttpRequest");
        if (method == "POST") xhr.setRequestHeader("Content-Type", "application/x-www-form-urlencoded; charset=UTF-8");
        xhr.onload = function () {
            var result;
            try { result = JSON.parse(xhr.responseText); }
            catch (e) { result = xhr.status == 200 ? { state: "", message: xhr.responseText } : { state: "error", message: xhr.status + " " + xhr.statusText }; }
            if (callback) callback(result);
        };
        xhr.send(body);
    },
    get: function (url, data, callback) { srm.ajax("GET", url, data, callback); },
    post: function (url, data, callback) {
        data = data || {};
        data.__RequestVerificationToken = srm.token();
        srm.ajax("POST", url, data, callback);
    },
    // Posts and shows the {state, message} answer; calls done after a success.
    submit: function (url, data, done) {
        srm.post(url, data, function (r) { srm.showMessage(r); if (r.state == "success" && done) done(r); });
    },
    showMessage: function (r) {
        var box = document.getElementById("message");
        box.className = "message " + (r.state || "");
        box.textContent = r.message;
    },
    // Reads the inputs with a name inside a form into an object.
    collect: function (formId) {
        var o = {}, inputs = document.getElementById(formId).querySelectorAll("[name]");
        for (var i = 0; i < inputs.length; i++) o[inputs[i].name] = inputs[i].value;
        return o;
    },
    fill: function (formId, row) {
        var inputs = document.getElementById(formId).querySelectorAll("[name]");
        for (var i = 0; i < inputs.length; i++) {
            var v = row[inputs[i].name];
            inputs[i].value = v === null || v === undefined ? "" : v;
        }
    },
    queryString: function (name) {
        var m = new RegExp("[?&]" + name + "=([^&]*)").exec(location.search);
        return m ? decodeURIComponent(m[1]) : "";
    },
    // A table filled from {rows, total, page, records}; columns are the "data-cols" of the table,
    // headed by its "data-labels" and as wide as its "data-widths" (pixels) where it has them.
    grid: function (tableId, url, queryFn, rowsPerPage) {
        var table = document.getElementById(tableId);
        var cols = table.getAttribute("data-cols").split(",");
        var labels = (table.getAttribute("data-labels") || "").split(","), widths = (table.getAttribute("data-widths") || "").split(",");
        var g = { page: 1, rows: [], loads: 0 };
        g.load = function (page) {
            g.page = page || g.page;
            var q = queryFn ? queryFn() : {}, n = ++g.loads;
            q.rows = rowsPerPage || 20; q.page = g.page; q.sidx = cols[0]; q.sord = "desc";
            srm.get(url, q, function (r) {
                if (n != g.loads) return; // only the answer to the latest load is shown
                g.rows = r.rows || (r instanceof Array ? r : []);
                var html = "<tr><th></th>" + cols.map(function (c, i) { return "<th" + (widths[i] ? " style='width:" + widths[i] + "px'" : "") + ">" + (labels[i] || c) + "</th>"; }).join("") + "</tr>";
                for (var i = 0; i < g.rows.length; i++) {
                    html += "<tr><td><input type='checkbox' data-row='" + i + "'/></td>";
                    for (var c = 0; c < cols.length; c++) {
                        var v = g.rows[i][cols[c]];
                        html += "<td>" + String(v === null || v === undefined ? "" : v).replace(/</g, "&lt;") + "</td>";
                    }
                    html += "</tr>";
                }
                table.innerHTML = html;
                var pager = document.getElementById(tableId + "Pager");
                if (pager) pager.innerHTML = "共 " + (r.records || 0) + " 条 第 " + (r.page || 1) + "/" + (r.total || 0) + " 页 " +
                    "<a href='#' onclick='return false' id='" + tableId + "Prev'>上一页</a> <a href='#' onclick='return false' id='" + tableId + "Next'>下一页</a>";
                if (pager) {
                    document.getElementById(tableId + "Prev").onclick = function () { if (g.page > 1) g.load(g.page - 1); return false; };
                    document.getElementById(tableId + "Next").onclick = function () { if (g.page < r.total) g.load(g.page + 1); return false; };
                }
            });
        };
        g.selected = function () {
            var list = [], boxes = table.querySelectorAll("input[data-row]:checked");
            for (var i = 0; i < boxes.length; i++) list.push(g.rows[boxes[i].getAttribute("data-row")]);
            return list;
        };
        return g;
    },
    // Fills a select with the rows of a list action (value and text columns), then calls done.
    options: function (selectId, url, data, valueCol, textCol, done) {
        srm.get(url, data, function (rows) {
            var html = "<option value=''></option>";
            for (var i = 0; i < (rows.length || 0); i++)
                html += "<option value='" + rows[i][valueCol] + "'>" + rows[i][valueCol] + " " + (rows[i][textCol] || "") + "</option>";
            document.getElementById(selectId).innerHTML = html;
            if (done) done();
        });
    },
    // Posts the files of a file input with the data as multipart form data; the JSON answer goes to callback.
    upload: function (url, data, fileInputId, callback) {
        var form = new FormData(), files = document.getElementById(fileInputId).files;
        for (var k in data) form.append(k, data[k]);
        for (var i = 0; i < files.length; i++) form.append("file" + i, files[i]);
        form.append("__RequestVerificationToken", srm.token());
        var xhr = new XMLHttpRequest();
        xhr.open("POST", url, true);
        xhr.setRequestHeader("X-Requested-With", "XMLHttpRequest");
        xhr.onload = function () {
            var r;
            try { r = JSON.parse(xhr.responseText); } catch (e) { r = { state: "error", message: xhr.status + " " + xhr.statusText }; }
            (callback || srm.showMessage)(r);
        };
        xhr.send(form);
    },
    // Posts a form to the url, so the answer (an Excel file) downloads.
    download: function (url, data) {
        var form = document.createElement("form");
        form.method = "post"; form.action = url;
        data = data || {}; data.__RequestVerificationToken = srm.token();
        for (var k in data) {
            var input = document.createElement("input");
            input.type = "hidden"; input.name = k; input.value = data[k];
            form.appendChild(input);
        }
        document.body.appendChild(form);
        form.submit();
        document.body.removeChild(form);
    }
};
