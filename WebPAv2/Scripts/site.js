// Web personal account pages. Objects: the object tree (Update, with its filter), the group's objects
// (ShowObjects), the object card (ShowModal) with its contacts (GetClientInfo, SaveDataClient) and
// arming (ToArm); events are read every few seconds (ReadEvent) and SignalR's ObjectHub says when
// to refresh. Reports: the tree with check boxes and ShowReport. Layout: branding settings for an
// administrator (ShowSettings, Upload, SaveSettings).
$(function () {
    var root = $('body').data('root');
    function url(action) { return root + 'Home/' + action; }

    // 403: the user was disconnected (idle); Logout brings the login page with the reason
    $(document).ajaxError(function (event, xhr) {
        if (xhr.status === 403) location.href = root + 'Account/Logout';
    });

    var $tree = $('#tree');
    var page = $tree.data('page');
    var mask = '';

    function update() {
        var expanded = {};
        if ($tree.data('treeview'))
            $.each($tree.treeview('getExpanded'), function (i, node) { expanded[node.id] = true; });
        $.get(url('Update'), { mask: mask }, function (json) {
            var nodes = json ? JSON.parse(json) : [];
            (function keep(list) {
                $.each(list || [], function (i, node) {
                    if (expanded[node.id]) node.state.expanded = true;
                    keep(node.nodes);
                });
            })(nodes);
            $tree.treeview({
                data: nodes,
                showCheckbox: page === 'reports',
                onNodeSelected: function (event, node) {
                    if (page !== 'objects') return;
                    if (node.group)
                        $('#objects').load(url('ShowObjects'), { id: node.idNode, idGroup: node.parentNodeId === '-1' ? '' : node.parentNodeId });
                    else
                        showModal(node.objectsID, '1', '0', '');
                }
            });
        });
    }

    if ($tree.length) {
        update();
        $('#tree-filter').on('input', function () {
            mask = $(this).val();
            update();
        });
    }

    // --- Objects ---
    // refreshes may cross a command's answer: only the last asked card is shown, with the last result
    var cardRequest = 0, cardRezult = '';
    function showModal(id, tab, row, rezult) {
        var n = ++cardRequest;
        cardRezult = rezult;
        $.get(url('ShowModal'), { id: id, tab: tab, selectedRow: row, rezultText: rezult, mask: mask }, function (html) {
            if (n !== cardRequest) return;
            $('#modal-object-content').html(html);
            $('#modal-object').modal('show');
            loadClient();
        });
    }

    function card() { return $('#object-card'); }

    function loadClient() {
        var $row = $('#tab-clients tr.client[data-row="' + card().data('row') + '"]');
        if ($row.length)
            $('#client-info').load(url('GetClientInfo'), { idObject: card().data('id'), idClient: $row.data('client') });
    }

    if (page === 'objects') {
        $('#objects').on('click', 'tr.object', function () { showModal($(this).data('id'), '1', '0', ''); });
        $('#modal-object')
            .on('click', 'a[data-tab]', function () { card().data('tab', $(this).data('tab')); })
            .on('click', 'tr.client', function () {
                $(this).addClass('info').siblings().removeClass('info');
                card().data('row', $(this).data('row'));
                loadClient();
            })
            .on('click', '#save-client', function () {
                $.post(url('SaveDataClient'), $('#client-form').serialize(), function (text) { $('#client-rezult').text(text); });
            })
            .on('click', '.to-arm', function () {
                var id = card().data('id');
                $.get(url('ToArm'), { id: id, arm: $(this).data('arm') }, function (html) {
                    // the answer is marked up; the card takes it back as plain text (request validation)
                    showModal(id, card().data('tab'), card().data('row'), $('<div>').html(html).text());
                });
            });

        function refresh() {
            update();
            if ($('#modal-object').hasClass('in'))
                showModal(card().data('id'), card().data('tab'), card().data('row'), cardRezult);
        }

        var hub = $.connection.objectHub;
        hub.client.addMessage = refresh;
        // long polling: nginx hands fastcgi answers over whole, so streaming transports would stall
        $.connection.hub.start({ transport: 'longPolling' });
        setInterval(function () { $.get(url('ReadEvent')); }, 5000);
    }

    // --- Reports ---
    function sqlDate(d) {
        function two(n) { return (n < 10 ? '0' : '') + n; }
        return d.getFullYear() + '-' + two(d.getMonth() + 1) + '-' + two(d.getDate()) + ' ' +
            two(d.getHours()) + ':' + two(d.getMinutes()) + ':' + two(d.getSeconds());
    }

    if (page === 'reports') {
        function showSubtypes() {
            var type = $('#report-type').val();
            $('#report-form select[data-type]').each(function () { $(this).toggle($(this).data('type') == type); });
        }
        showSubtypes();
        $('#report-type').change(showSubtypes);
        $('#check-all').click(function () { $tree.treeview('checkAll'); });
        $('#show-report').click(function () {
            var ids = $.map($tree.treeview('getChecked'), function (node) { return node.group ? null : node.objectsID; });
            var type = $('#report-type').val();
            var period = $('#report-period').val();
            var start = new Date(), end = new Date();
            if (period === '1')
                start.setMonth(start.getMonth() - 1);
            else {
                start = new Date($('#report-start').val() + 'T00:00:00');
                end = new Date($('#report-end').val() + 'T23:59:59');
            }
            $.ajax({
                url: url('ShowReport'), traditional: true,
                data: { ids: ids, type: type, subType: $('#report-form select[data-type="' + type + '"]').val() || 1, period: period, start: sqlDate(start), end: sqlDate(end) },
                success: function (html) { $('#report').html(html); }
            });
        });
    }

    // --- Branding settings (administrator) ---
    $('#settings-link').click(function (e) {
        e.preventDefault();
        $('#modal-settings-content').load(url('ShowSettings'), function () { $('#modal-settings').modal('show'); });
    });
    $('#modal-settings')
        .on('change', '#logo-file', function () {
            var data = new FormData();
            data.append('logo', this.files[0]);
            $.ajax({ url: url('Upload'), type: 'POST', data: data, processData: false, contentType: false })
                .done(function () { $('#settings-rezult').text('Логотип загружен, он сменится после сохранения.'); });
        })
        .on('click', '#save-settings', function () {
            $.post(url('SaveSettings'), $('#settings-form').serialize())
                .done(function (text, status, xhr) {
                    if (xhr.status === 202) location.reload();
                    else $('#settings-rezult').text(text);
                });
        });
});
