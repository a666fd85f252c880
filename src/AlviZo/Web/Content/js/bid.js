// Bidding pages (BicDoc_*): file uploads, plain lists from {rows} answers, the work point as the pages send it.
var bid = {
    // Posts the files of an <input type=file> with the fields in data; callback gets the JSON answer.
    upload: function (url, inputId, data, callback) {
        srm.upload(url, data, inputId, callback);
    },
    // Fills a table (data-cols) from an answer's rows (or the first array in it).
    fill: function (tableId, rows) {
        var table = document.getElementById(tableId), cols = table.getAttribute("data-cols").split(",");
        var html = "<tr><th>" + cols.join("</th><th>") + "</th></tr>";
        for (var i = 0; i < rows.length; i++) {
            html += "<tr>";
            for (var c = 0; c < cols.length; c++) {
                var v = rows[i][cols[c]];
                html += "<td>" + String(v === null || v === undefined ? "" : v).replace(/</g, "&lt;") + "</td>";
            }
            html += "</tr>";
        }
        table.innerHTML = html;
    },
    list: function (tableId, url, data) {
        srm.get(url, data, function (r) {
            var rows = r.rows;
            if (!rows) for (var k in r) if (r[k] instanceof Array) rows = r[k];
            bid.fill(tableId, rows || (r instanceof Array ? r : []));
        });
    },
    // The first row selected in a grid, or a message.
    one: function (grid) {
        var rows = grid.selected();
        if (rows.length != 1) { srm.showMessage({ state: "error", message: "请选择一条记录" }); return null; }
        return rows[0];
    }
};
