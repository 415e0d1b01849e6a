const { test } = require('node:test');
const assert = require('node:assert');
const fs = require('node:fs');
const os = require('node:os');
const path = require('node:path');
const { spawnSync } = require('node:child_process');

const chrome = 'data/Google/Chrome/Application/chrome.exe';
const record = '#!/bin/sh\nprintf "%s\\n" "$@" > "$0.args"\n';

// Runs bin/Rikka.exe in a new folder, with its data/ as LocalApplicationData and the given files in it.
function run(files, args) {
 const dir = fs.mkdtempSync(path.join(os.tmpdir(), 'rikka-'));
 for (const [file, text] of Object.entries(files)) {
  fs.mkdirSync(path.dirname(path.join(dir, file)), { recursive: true });
  fs.writeFileSync(path.join(dir, file), text, { mode: 0o755 });
 }
 const env = { ...process.env, MONO_IOMAP: 'all', XDG_DATA_HOME: path.join(dir, 'data') };
 const r = spawnSync('mono', [path.resolve('bin/Rikka.exe'), ...args], { cwd: dir, env, timeout: 60000 });
 return { status: r.status, dir, read: (file) => fs.readFileSync(path.join(dir, file)) };
}

test('--test takes a screenshot with Chromium', () => {
 const r = run({ [chrome]: fs.readFileSync('stubs/chrome.exe') }, ['--test']);
 assert.strictEqual(r.status, 0);
 assert.ok(r.read('RikkaGame/Test.png').length > 0);
 assert.strictEqual(r.read('RikkaGame/code.txt').toString(), '0');
});

test('normal start opens the extracted game in Chrome before Edge', () => {
 const r = run({ [chrome]: record, 'data/Microsoft/Edge/Application/msedge.exe': record }, []);
 assert.strictEqual(r.status, 0);
 assert.ok(!fs.existsSync(path.join(r.dir, 'data/Microsoft/Edge/Application/msedge.exe.args')));
 const url = r.read(chrome + '.args').toString().match(/^--app=(file:\S+\/RikkaGame\/Rikka-[0-9A-F]{16}\.html)$/m)[1];
 const file = new URL(url).pathname;
 assert.ok(file.startsWith(path.join(r.dir, 'data/')));
 assert.deepStrictEqual(fs.readFileSync(file), fs.readFileSync('src/game.html'));
});

test('no browser fails --test with 1', () => {
 assert.strictEqual(run({}, ['--test']).status, 1);
});

test('a failed check answers 3', () => {
 const r = run({ [chrome]: '#!/bin/sh\necho png > RikkaGame/Test.png\nexit 5\n' }, ['--test']);
 assert.strictEqual(r.status, 3);
 assert.strictEqual(r.read('RikkaGame/code.txt').toString(), '5');
 assert.strictEqual(run({ [chrome]: '#!/bin/sh\n', 'RikkaGame/Test.png': 'old' }, ['--test']).status, 3);
});
