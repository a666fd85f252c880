// Vendor performance and report pages: tables from JSON rows, score inputs, echarts bar charts for chart rows, file upload.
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
    // An echarts bar chart: one category per row ("name"), one series per other column.
    bars: function (id, r) {
        var rows = pf.rows(r), el = document.getElementById(id);
        var cols = rows.length ? Object.keys(rows[0]).filter(function (c) { return c != "name"; }) : [];
        el.style.width = "800px"; el.style.height = "300px";
        (echarts.getInstanceByDom(el) || echarts.init(el)).setOption({
            tooltip: {}, legend: { data: cols },
            xAxis: { type: "category", data: rows.map(function (row) { return String(row.name); }) }, yAxis: { type: "value" },
            series: cols.map(function (c) { return { name: c, type: "bar", data: rows.map(function (row) { return +row[c] || 0; }) }; })
        }, true);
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
