// Stands in for an Active Directory domain controller, for the tests and tries of Network Management.
// It is not Active Directory: it answers simple bind, search, modify, unbind and abandon over
// plain LDAP, with the directory of directory.json held in memory.
// Start: node server.js PORT PASSWORD (listens on 127.0.0.1; binds as "administrator" with PASSWORD)
'use strict'
const net = require('net')
const { BerReader } = require('@ldapjs/asn1')
const { DN } = require('@ldapjs/dn')
const { LdapMessage, BindResponse, SearchResultEntry, SearchResultDone, ModifyResponse } = require('@ldapjs/messages')

const [port, password] = process.argv.slice(2)
const SUCCESS = 0
const NO_SUCH_OBJECT = 32
const INVALID_CREDENTIALS = 49

// DNs are compared without case: each entry is kept under its lower-case DN.
const parse = (dn) => DN.fromString(dn.toString().toLowerCase())
const entries = new Map()
for (const { dn, ...attributes } of require('./directory.json')) {
  entries.set(parse(dn).toString(), { dn, name: parse(dn), attributes })
}

// The entry's own spelling of an attribute name, matched without case.
const attributeName = (entry, type) =>
  Object.keys(entry.attributes).find((name) => name.toLowerCase() === type.toLowerCase()) || type

function inScope (base, name, scope) {
  if (scope === 0) return base.equals(name)
  if (scope === 1) return base.parentOf(name) && name.length === base.length + 1
  return base.equals(name) || base.parentOf(name)
}

function search (request, send) {
  const base = parse(request.baseObject)
  if (!entries.has(base.toString())) return send(new SearchResultDone({ messageId: request.messageId, status: NO_SUCH_OBJECT }))
  const wanted = request.attributes.map((type) => type.toLowerCase())
  for (const entry of entries.values()) {
    if (!inScope(base, entry.name, request.scope) || !request.filter.matches(entry.attributes, false)) continue
    const attributes = Object.keys(entry.attributes)
      .filter((type) => wanted.length === 0 || wanted.includes('*') || wanted.includes(type.toLowerCase()))
      .map((type) => ({ type, values: entry.attributes[type] }))
    send(new SearchResultEntry({ messageId: request.messageId, objectName: entry.dn, attributes }))
  }
  send(new SearchResultDone({ messageId: request.messageId, status: SUCCESS }))
}

function modify (request) {
  const entry = entries.get(parse(request.object).toString())
  if (!entry) return NO_SUCH_OBJECT
  for (const change of request.changes) {
    const name = attributeName(entry, change.modification.type)
    const values = change.modification.values
    let current = entry.attributes[name] || []
    if (change.operation === 'add') current = current.concat(values.filter((v) => !current.includes(v)))
    if (change.operation === 'delete') current = values.length ? current.filter((v) => !values.includes(v)) : []
    if (change.operation === 'replace') current = values
    if (current.length) entry.attributes[name] = current
    else delete entry.attributes[name]
  }
  return SUCCESS
}

function handle (request, socket) {
  const send = (response) => socket.write(response.toBer().buffer)
  const messageId = request.messageId
  switch (request.type) {
    case 'BindRequest': {
      const ok = request.name === 'administrator' && request.credentials === password
      return send(new BindResponse({ messageId, status: ok ? SUCCESS : INVALID_CREDENTIALS }))
    }
    case 'SearchRequest': return search(request, send)
    case 'ModifyRequest': return send(new ModifyResponse({ messageId, status: modify(request) }))
    case 'AbandonRequest': return
    default: return socket.end() // UnbindRequest, and anything this stand-in does not do
  }
}

// Cuts whole LDAP messages (BER sequences) out of the stream.
function messageLength (buffer) {
  if (buffer.length < 2) return 0
  const first = buffer[1]
  if (first < 0x80) return buffer.length >= 2 + first ? 2 + first : 0
  const bytes = first & 0x7f
  if (buffer.length < 2 + bytes) return 0
  const length = 2 + bytes + buffer.readUIntBE(2, bytes)
  return buffer.length >= length ? length : 0
}

net.createServer((socket) => {
  let pending = Buffer.alloc(0)
  socket.on('error', () => socket.destroy())
  socket.on('data', (data) => {
    pending = Buffer.concat([pending, data])
    for (let length; (length = messageLength(pending)) > 0; pending = pending.subarray(length)) {
      handle(LdapMessage.parse(new BerReader(pending.subarray(0, length))), socket)
    }
  })
}).listen(Number(port), '127.0.0.1', () => console.log(`listening on 127.0.0.1:${port}`))
