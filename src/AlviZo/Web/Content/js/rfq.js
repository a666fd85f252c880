// RFQ pages (询报价): select options, tables with input cells, typed lines and file uploads.
var rfq = {
    // Fills a select from a JSON array (or {rows}); v and t name the value and text fields.
    options: function (id, url, data, v, t, done) {
        srm.get(url, data, function (r) {
            var rows = r.rows || r, html = "<option value=''></option>";
            for (var i = 0; i < rows.length; i++) html += "<option value='" + rows[i][v] + "'>" + rows[i][v] + " " + (rows[i][t] || "") + "</option>";
            document.getElementById(id).innerHTML = html;
            if (done) done(rows);
        });
    },
    // A table of rows with a checkbox each; columns in "inputs" are text boxes. Returns {rows, selected(), values()}.
    table: function (id, rows, cols, inputs) {
        inputs = inputs || [];
        var html = "<tr><th></th><th>" + cols.join("</th><th>") + "</th></tr>";
        for (var i = 0; i < rows.length; i++) {
            html += "<tr><td><input type='checkbox' data-row='" + i + "'/></td>";
            for (var c = 0; c < cols.length; c++) {
                var v = rows[i][cols[c]]; v = v === null || v === undefined ? "" : String(v).replace(/</g, "&lt;").replace(/'/g, "&#39;");
                html += inputs.indexOf(cols[c]) >= 0 ? "<td><input size='8' data-i='" + i + "' data-c='" + cols[c] + "' value='" + v + "'/></td>" : "<td>" + v + "</td>";
            }
            html += "</tr>";
        }
        var table = document.getElementById(id);
        table.innerHTML = html;
        return {
            rows: rows,
            values: function () {
                var boxes = table.querySelectorAll("input[data-c]");
                for (var b = 0; b < boxes.length; b++) rows[boxes[b].getAttribute("data-i")][boxes[b].getAttribute("data-c")] = boxes[b].value;
                return rows;
            },
            selected: function () {
                var list = [], boxes = table.querySelectorAll("input[data-row]:checked"), all = this.values();
                for (var b = 0; b < boxes.length; b++) list.push(all[boxes[b].getAttribute("data-row")]);
                return list;
            }
        };
    },
    load: function (id, url, data, cols, inputs, done) {
        srm.get(url, data, function (r) { var t = rfq.table(id, r.rows || r, cols, inputs); if (done) done(t, r); });
    },
    // "a,b,c" lines of a textarea into objects with the given field names.
    lines: function (id, fields) {
        var list = [], text = document.getElementById(id).value.split("\n");
        for (var i = 0; i < text.length; i++) {
            if (!text[i].trim()) continue;
            var parts = text[i].split(","), o = {};
            for (var f = 0; f < fields.length; f++) o[fields[f]] = (parts[f] || "").trim();
            list.push(o);
        }
        return list;
    },
    // A GET whose answer is plain text (a new number).
    text: function (url, data, callback) {
        var xhr = new XMLHttpRequest();
        xhr.open("GET", url + "?" + srm.param(data), true);
        xhr.onload = function () { callback(xhr.responseText); };
        xhr.send();
    },
    ids: function (rows, key) { return JSON.stringify(rows.map(function (r) { return r[key || "ID"]; })); },
    // Posts the chosen file(s) with the fields as multipart form data.
    upload: function (url, data, fileId, callback) {
        srm.upload(url, data, fileId, callback);
    },
    files: function (id, url, data, key) {
        srm.get(url, data, function (r) {
            var list = r[key || "fileNameList"] || [], html = "";
            for (var i = 0; i < list.length; i++) html += "<li><a href='" + list[i].FilePath + "'>" + list[i].FileName + "</a></li>";
            document.getElementById(id).innerHTML = html;
        });
    }
};
