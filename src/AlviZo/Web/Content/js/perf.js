// Vendor performance and report pages: tables from JSON rows, score inputs, bars for chart rows, file upload.
var pf = {
    cell: function (v) { return String(v === null || v === undefined ? "" : v).replace(/</g, "&lt;"); },
    rows: function (r) {
        if (r && r.rows) r = r.rows;
        if (Array.isArray(r)) return r;
        srm.showMessage(r);
        return [];
    },
    // A table of the rows; columns are cols or the first row's keys; input names a column edited in place.
    table: function (id, r, cols, input) {
        var rows = pf.rows(r);
        cols = cols || (rows.length ? Object.keys(rows[0]) : []);
        var html = "<tr><th></th><th>" + cols.join("</th><th>") + "</th></tr>";
        rows.forEach(function (row, i) {
            html += "<tr><td><input type='checkbox' data-row='" + i + "'/></td>" + cols.map(function (c) {
                return "<td>" + (c == input ? "<input size='6' data-id='" + pf.cell(row.ID) + "' value='" + pf.cell(row[c]) + "'/>" : pf.cell(row[c])) + "</td>";
            }).join("") + "</tr>";
        });
        var t = document.getElementById(id);
        t.innerHTML = html;
        t.data = rows;
    },
    selected: function (id) {
        var t = document.getElementById(id), list = [];
        t.querySelectorAll("input[data-row]:checked").forEach(function (b) { list.push(t.data[b.getAttribute("data-row")]); });
        return list;
    },
    // [{ID, name: value}] from the inputs of a table
    values: function (id, name) {
        var list = [];
        document.getElementById(id).querySelectorAll("input[data-id]").forEach(function (e) {
            var o = { ID: e.getAttribute("data-id") };
            o[name] = e.value;
            list.push(o);
        });
        return list;
    },
    // One bar per row and numeric column (all but "name"), scaled to the largest value.
    bars: function (id, r) {
        var rows = pf.rows(r), max = 0, html = "", colors = ["#4a7ebb", "#c0504d", "#9bbb59"];
        var cols = rows.length ? Object.keys(rows[0]).filter(function (c) { return c != "name"; }) : [];
        rows.forEach(function (row) { cols.forEach(function (c) { max = Math.max(max, Math.abs(+row[c] || 0)); }); });
        rows.forEach(function (row) {
            cols.forEach(function (c, i) {
                var v = +row[c] || 0;
                html += "<div><span style='display:inline-block;width:180px'>" + pf.cell(row.name) + " " + c + "</span><i style='display:inline-block;height:12px;width:" +
                    (max ? Math.round(Math.abs(v) * 300 / max) : 0) + "px;background:" + colors[i % 3] + "'></i> " + v + "</div>";
            });
        });
        document.getElementById(id).innerHTML = html || "无数据";
    },
    upload: function (url, fileId, data, callback) {
        var form = new FormData(), xhr = new XMLHttpRequest();
        form.append("file", document.getElementById(fileId).files[0]);
        for (var k in data) form.append(k, data[k]);
        xhr.open("POST", url + "?" + srm.param(data), true);
        xhr.onload = function () { callback(JSON.parse(xhr.responseText)); };
        xhr.send(form);
    }
};
