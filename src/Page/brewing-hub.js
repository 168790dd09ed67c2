/* Brewing Hub page script: draws the brewing panel in #slbrewinghub from the catalogue and state
   the plug-in passes to window.__slbrewinghub, in the words of window.__slbrewinghubWords (read at
   each render), and posts clicks as "slmod|brewinghub|VERB|..." via window.GameWeb.postMessage.
   Running it again replaces the panel and the API. */
(function () {
  'use strict';
  const ID = 'slbrewinghub', PREFIX = 'slmod|brewinghub|';
  const TABS = ['tabNow', 'tabRecipes', 'tabIngs', 'tabBarrels'];
  const CSS = '#R{position:fixed;top:0;right:0;width:30em;max-height:100vh;overflow:auto;z-index:99999;' +
    'padding:.6em;background:#1c1712;color:#eee;font:13px/1.35 sans-serif}#R [hidden]{display:none!important}' +
    '#R h1{font-size:1.3em;margin:0}#R button{font:inherit;color:inherit;background:#5a4630;border:1px solid #8a6d4a;' +
    'margin:.2em .3em .2em 0}#R .on{background:#a8823f}#R .box{border:1px solid #554;padding:.4em;margin:.4em 0}' +
    '#R .m{opacity:.75}#R .urg{color:#fa6}#R .ok{color:#8e8}#R .click{cursor:pointer}#R .chip{display:inline-block;margin-right:.5em}' +
    '#R .ic{display:inline-block;width:1.4em;height:1.4em;margin-right:.3em;vertical-align:middle;text-align:center;background:#444}' +
    '#R input[type=text]{width:100%;box-sizing:border-box;font:inherit}#R table{width:100%;border-collapse:collapse}' +
    '#R td{text-align:right}#R td:first-child{text-align:left}#R .st{padding:.3em;background:#333}' +
    '#R .st-Success{background:#254f2a}#R .st-Warning{background:#6b5416}#R .st-Error{background:#752020}';

  let cat = {}, names = {}, st = {show: false}, lastState = '', lastWords = null;
  let tab = 0, look = '', stText = '', stKind = 'Normal';

  // Posts one message through the game's bridge; does nothing without one.
  function post(text) {
    try {
      const g = window.GameWeb;
      if (g && typeof g.postMessage === 'function') g.postMessage(PREFIX + text);
    } catch (e) { /* bridge gone */ }
  }

  // Sends a problem as a one-line diag note.
  function diag(where, e) {
    post('diag|' + (where + ': ' + ((e && (e.stack || e.message)) || e)).replace(/\s+/g, ' ').slice(0, 400));
  }

  // The current wording of a key (or the key), with {0} {1} ... filled in.
  function w(key, ...args) {
    const words = window.__slbrewinghubWords || {};
    const text = typeof words[key] === 'string' ? words[key] : key;
    return text.replace(/\{(\d+)\}/g, (m, i) => (i < args.length ? String(args[i]) : m));
  }

  // A number shown with at most two decimals.
  function f(x) {
    return typeof x === 'number' && isFinite(x) ? String(Math.round(x * 100) / 100) : '-';
  }

  // Hours as "5h", or "1d 2h" from a day up.
  function hrs(h) {
    h = Math.max(0, Math.round(+h || 0));
    return h >= 24 ? w('daysHours', Math.floor(h / 24), h % 24) : w('hoursShort', h);
  }

  // A new element with class and text (as textContent), appended to parent if any.
  function put(parent, tag, cls, text) {
    const e = document.createElement(tag);
    if (cls) e.className = cls;
    if (text != null) e.textContent = text;
    return parent ? parent.appendChild(e) : e;
  }

  // A button that posts a message when clicked.
  function btn(parent, text, message) {
    const b = put(parent, 'button', '', text);
    b.type = 'button';
    b.onclick = () => post(message);
  }

  // A checkbox calling change(checked); returns its label's text span.
  function check(parent, on, change) {
    const label = put(parent, 'label', 'chip click'), box = put(label, 'input');
    box.type = 'checkbox';
    box.checked = !!on;
    box.onchange = () => change(box.checked);
    return put(label, 'span');
  }

  // The "brew again when collected" toggle of one barrel.
  function againToggle(parent, id, on) {
    check(parent, on, (v) => post('rebrew|' + id + '|' + (v ? 1 : 0))).textContent = ' ' + w('againWhen');
  }

  // The catalogue's name for an id, or "#id".
  function name(id) {
    const it = names[id];
    return it && it.name != null ? String(it.name) : '#' + id;
  }

  // The catalogue's drink of a tier, if any.
  const drinkOf = (tier) => (cat.drinks || []).find((d) => d.tier === tier);

  // Whether the open barrel takes food: idle and not locked, as the plug-in asks before a move.
  function canFill(s) {
    const b = s.barrel || {};
    return b.state === 0 && !b.locked;
  }

  // The first letter of a name, in place of an icon.
  function letter(text) {
    return put(null, 'span', 'ic', (Array.from(text.replace(/^#/, ''))[0] || '?').toUpperCase());
  }

  // An id's icon (or letter), name and suffix.
  function item(parent, id, suffix, cls) {
    const span = put(parent, 'span', cls), it = names[id] || {}, nm = name(id);
    if (it.icon) {
      const img = put(span, 'img', 'ic');
      img.alt = '';
      img.onerror = () => img.replaceWith(letter(nm));
      img.src = it.icon;
    } else span.appendChild(letter(nm));
    span.appendChild(document.createTextNode(nm + (suffix || '')));
    return span;
  }

  // A tier's drink and the tier's word.
  function tierHead(parent, tier) {
    const d = drinkOf(tier), line = put(parent, 'div');
    if (d) item(line, d.id, '', '').style.fontWeight = 'bold';
    put(line, 'span', 'm', ' ' + w('tier' + tier));
    return line;
  }

  // The root, and the parts kept across renders (so the search field keeps its focus).
  const old = document.getElementById(ID);
  if (old) {
    if (old.contains(document.activeElement)) document.activeElement.blur();
    old.remove();
  }
  const root = put(null, 'div');
  root.id = ID;
  put(root, 'style').textContent = CSS.replace(/#R/g, '#' + ID);
  const ui = put(root, 'div');
  const title = put(ui, 'h1'), head = put(ui, 'div'), tabs = put(ui, 'div');
  const ctl = put(ui, 'div'), body = put(ui, 'div'), stLine = put(root, 'div');
  const search = put(ctl, 'input');
  search.type = 'text';
  search.oninput = () => { look = search.value; draw(); };
  search.onkeydown = (e) => e.stopPropagation();
  search.onfocus = () => post('focus|1');
  search.onblur = () => post('focus|0');
  const opt = {rawOnly: false, haveOnly: false}, filters = put(ctl, 'div');
  const optText = Object.keys(opt).map((k) => [k, check(filters, false, (v) => { opt[k] = v; draw(); })]);
  (document.body || document.documentElement).appendChild(root);

  // Shows the status line; hides the root when there is nothing to show.
  function drawStatus() {
    stLine.textContent = stText;
    stLine.className = 'st st-' + stKind;
    stLine.hidden = !stText;
    root.hidden = ui.hidden && !stText;
  }

  // Redraws everything; a failure becomes a diag note.
  function draw() {
    try {
      const s = st || {};
      if ((s.show === false || tab !== 2) && document.activeElement === search) search.blur();
      ui.hidden = s.show === false;
      drawStatus();
      if (ui.hidden) return;
      title.textContent = w('title');
      drawHead(s, head);
      tabs.textContent = '';
      TABS.forEach((key, i) => {
        const b = put(tabs, 'button', i === tab ? 'on' : '', w(key));
        b.type = 'button';
        b.onclick = () => { tab = i; draw(); };
      });
      ctl.hidden = tab !== 2;
      search.placeholder = w('search');
      optText.forEach(([k, span]) => { span.textContent = ' ' + w(k); });
      body.textContent = '';
      [drawNow, drawRecipes, drawIngs, drawBarrels][tab](s, body);
    } catch (e) {
      diag('render', e);
    }
  }

  // The open barrel: its mix, contents, nudges and controls.
  function drawHead(s, p) {
    p.textContent = '';
    const b = s.barrel || {}, m = s.mix || {}, c = s.contents || [], r = s.rules || {};
    const row = (s.barrels || []).find((x) => x.open) || {}, fill = canFill(s);
    const box = put(p, 'div', 'box');
    if (row.name) put(box, 'div', 'm', row.name);
    if (b.state === 1) put(box, 'div', 'm', w('readyIn', hrs(row.remain)));
    else if (b.state === 2) put(box, 'div', 'ok', w('ready'));
    else if (!m.count) put(box, 'div', 'm', w('addFood'));
    else {
      tierHead(box, m.tier);
      put(box, 'div', '', [w('quality') + ' ' + f(m.q), w('satiety') + ' ' + f(m.sat),
        w('morale') + ' ' + f(m.mood), w('bottles', m.bottles)].join(' · '));
      const notes = [];
      if (!m.canStart) notes.push(w('tooLittle', f(r.min)));
      else {
        notes.push(w('startNow', hrs(m.hours)));
        if (m.wasted > 0) notes.push(w('wasted', f(m.wasted)));
        notes.push(m.next > 0 ? w('moreFills', f(m.next), m.bottles + 1) : w('full', r.max));
      }
      put(box, 'div', 'm', notes.join(' · '));
    }
    if (c.length) {
      const list = put(box, 'div');
      c.forEach((x) => {
        const chip = item(list, x.id, ' x' + x.n, fill ? 'chip click' : 'chip');
        if (!fill) return;
        chip.title = w('toBag');
        chip.onclick = () => post('remove|' + x.id);
      });
    }
    (s.nudges || []).forEach((n) => {
      const add = n.kind === 'add', d = drinkOf(n.tier), line = put(box, 'div', 'click');
      put(line, 'span', add ? 'ok' : 'urg', add ? '+ ' : '- ');
      put(line, 'span', '', w(add ? 'nAdd' : 'nRemove', n.n, name(n.id), d ? d.name : w('tier' + n.tier), n.bottles));
      put(line, 'span', 'm', ' · ' + n.where);
      line.onclick = () => post((add ? 'add|' : 'remove|') + n.id);
    });
    const bar = put(box, 'div');
    if (c.length && fill) btn(bar, w('empty'), 'empty');
    if (b.state === 2) {
      btn(bar, w('collect'), 'collect|' + b.id);
      btn(bar, w('again'), 'collectagain');
    }
    if (b.id != null) againToggle(bar, b.id, b.again);
  }

  // "Brew now": the best barrel of each tier, with a Load button.
  function drawNow(s, p) {
    for (let t = 0; t < 3; t++) {
      const plan = (s.plans || [])[t], box = put(p, 'div', 'box');
      tierHead(box, t);
      if (!plan) { put(box, 'div', 'm', w('noPlan')); continue; }
      const facts = [w('bottles', plan.bottles), hrs(plan.hours), w('quality') + ' ' + f(plan.q)];
      if (plan.wasted > 0) facts.push(w('wasted', f(plan.wasted)));
      put(box, 'div', '', facts.join(' · '));
      (plan.takes || []).forEach((k) => {
        const line = put(box, 'div', k.urgent ? 'urg' : '');
        item(line, k.id, ' x' + k.n + (k.urgent ? ' (!)' : ''));
        put(line, 'span', 'm', ' · ' + k.where);
      });
      if (canFill(s)) btn(box, w('load'), 'load|' + t);
    }
    put(p, 'p', 'm', w('nowNote') + ' ' + w(s.spoilingFirst ? 'spoilFirst' : 'freshFirst'));
    put(p, 'p', 'm', w('loadNote'));
  }

  // "Recipes": each drink with its quality band, description, requests and uses.
  function drawRecipes(s, p) {
    const r = s.rules || {};
    (cat.drinks || []).forEach((d) => {
      const box = put(p, 'div', 'box');
      tierHead(box, d.tier);
      const band = d.tier <= 0 ? w('below', f(r.low)) : d.tier >= 2 ? w('orMore', f(r.high))
        : w('orMore', f(r.low)) + ', ' + w('below', f(r.high));
      put(box, 'div', '', w('band', band));
      if (d.des) put(box, 'div', 'm', d.des);
      if (d.asks > 0) put(box, 'div', 'm', w('asks', d.asks));
      if ((d.used || []).length) {
        put(box, 'div', '', w('usedIn'));
        d.used.forEach((u) => {
          const line = put(box, 'div');
          item(line, u.make, '');
          put(line, 'span', 'm', ' = ' + [d.id].concat(u.with || []).map((id) => name(id)).join(' + '));
        });
      }
    });
    put(p, 'p', 'm', w('recipesNote', f(r.per), r.max));
    if (r.speed > 0) put(p, 'p', 'm', w('speedCut', Math.round(r.speed * 100)));
  }

  // "Ingredients": the filtered table; a row click adds one to the barrel.
  function drawIngs(s, p) {
    const have = s.have || {}, reach = s.reach || {}, all = cat.ings || [], q = look.trim().toLowerCase();
    const list = all.filter((g) => (!opt.rawOnly || !g.dish) && (!opt.haveOnly || have[g.id] > 0)
      && (!q || String(g.name).toLowerCase().includes(q)));
    const table = put(p, 'table'), hr = put(table, 'tr'), tierWord = w('tier' + s.reachTier), fill = canFill(s);
    ['colIng', 'colSat', 'colMood', 'colQual', 'colHave'].forEach((k) => put(hr, 'th', '', w(k)));
    put(hr, 'th', '', w(s.reachKeeps ? 'colKeeps' : 'colTo', tierWord));
    list.forEach((g) => {
      const tr = put(table, 'tr', fill ? 'click' : '');
      item(put(tr, 'td'), g.id, '');
      [f(g.sat), f(g.mood), g.sat > 0 ? f(g.mood / g.sat) : '-', have[g.id] || '',
        reach[g.id] != null ? reach[g.id] : ''].forEach((v) => put(tr, 'td', '', v));
      if (fill) tr.onclick = () => post('add|' + g.id);
    });
    put(p, 'p', 'm', w('ingsNote', list.length, all.length));
  }

  // "Barrels": every barrel in the base, with Collect and the brew-again toggle.
  function drawBarrels(s, p) {
    (s.barrels || []).forEach((b) => {
      const box = put(p, 'div', 'box'), hd = put(box, 'div'), line = put(box, 'div');
      put(hd, 'b', '', b.name);
      if (b.open) put(hd, 'span', 'm', ' ' + w('thisOne'));
      if (b.state === 1) put(line, 'span', '', w('hoursLeft', hrs(b.remain)));
      else if (b.state === 2) put(line, 'span', 'ok', w('ready'));
      else put(line, 'span', 'm', w(b.open && (s.contents || []).length ? 'nothing' : 'emptyBarrel'));
      if (b.state && b.result > 0) item(line, b.result, ' · ' + w('bottles', b.bottles), 'chip').style.marginLeft = '.5em';
      const bar = put(box, 'div');
      if (b.state === 2) btn(bar, w('collect'), 'collect|' + b.id);
      againToggle(bar, b.id, b.again);
    });
    put(p, 'p', 'm', w('barrelsNote'));
  }

  const api = {
    // Keeps the catalogue that names every id; redraws.
    catalog(c) {
      cat = c || {};
      names = {};
      (cat.ings || []).concat(cat.drinks || []).forEach((x) => { names[x.id] = x; });
      Object.keys(cat.items || {}).forEach((k) => { names[k] = cat.items[k]; });
      draw();
    },
    // Keeps a state (unless unchanged) and redraws; {show:false} hides all but the status.
    brew(s) {
      const key = JSON.stringify(s);
      if (key === lastState && window.__slbrewinghubWords === lastWords) return;
      lastState = key;
      lastWords = window.__slbrewinghubWords;
      st = s || {show: false};
      draw();
    },
    // Sets the status line; kind is Normal, Success, Warning or Error.
    status(text, kind) {
      stText = text == null ? '' : String(text);
      stKind = /^(Success|Warning|Error)$/.test(kind) ? kind : 'Normal';
      drawStatus();
    },
    // Scales the whole panel: 1 is normal.
    size(scale) {
      const n = +scale;
      if (n > 0 && isFinite(n)) root.style.fontSize = 13 * n + 'px';
    },
  };
  window.__slbrewinghub = api;
  // Page errors become diag notes (20 at most) while this run's API is live.
  let errors = 0;
  window.addEventListener('error', (e) => {
    if (window.__slbrewinghub === api && errors++ < 20) diag('error', e.error || (e.message + ' @' + e.filename + ':' + e.lineno));
  });
  draw();
  post('ready');
})();
