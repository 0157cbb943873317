// Stand-in for the courseware cloud (the real server can't be had): json-server on a fresh copy of db.json.
// Usage: node start.js [port]   (bound to 127.0.0.1, port 3900 by default)
const fs = require('fs');
const os = require('os');
const path = require('path');
const store = path.join(fs.mkdtempSync(path.join(os.tmpdir(), 'cloud-')), 'db.json');
fs.copyFileSync(path.join(__dirname, 'db.json'), store);
process.argv = [process.argv[0], 'json-server', store, '--host', '127.0.0.1', '--port', process.argv[2] || '3900'];
require('json-server/lib/cli/bin.js');
