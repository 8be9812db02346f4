# Stand-in for the vendor's Active Directory Janitor web service (SOAP 1.1, ASMX-style); answers from a data file.
# Usage: server.py [port] [datafile]  (or WS_PORT / WS_DATA; defaults 8642 and data.xml beside this file)
import os, sys, xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

NS = 'http://tempuri.org/'
SOAP = 'http://schemas.xmlsoap.org/soap/envelope/'
here = os.path.dirname(os.path.abspath(__file__))
port = int(sys.argv[1] if len(sys.argv) > 1 else os.environ.get('WS_PORT', 8642))
data = ET.parse(sys.argv[2] if len(sys.argv) > 2 else os.environ.get('WS_DATA', os.path.join(here, 'data.xml'))).getroot()

def xml(el):
	if el is None:
		return ''
	el.tail = None
	return ET.tostring(el, encoding='unicode')

def ver(el):
	return tuple(int(el.get(a)) for a in ('major', 'minor', 'revision', 'build'))

def upgrade(req):
	local = ver(ET.fromstring(req.findtext('{%s}localVersionXml' % NS)))
	newer = [u for u in data.iterfind('upgrades/version') if ver(u) > local]
	return xml(max(newer, key=ver)) if newer else ''

def url(req):
	name = req.findtext('{%s}name' % NS)
	return next((u.text or '' for u in data.iterfind('url') if u.get('name') == name), '')

OPS = {
	'GetAdList': lambda req: xml(data.find('ads')),
	'GetLatestVersionInfo': lambda req: xml(data.find('latest/version')),
	'GetLatestUpgradeVersionInfo': upgrade,
	'GetURL': url,
}

class Handler(BaseHTTPRequestHandler):
	protocol_version = 'HTTP/1.1'

	def do_POST(self):
		body = ET.fromstring(self.rfile.read(int(self.headers['Content-Length'])))
		req = body.find('{%s}Body' % SOAP)[0]
		op = req.tag.replace('{%s}' % NS, '')
		if op in OPS:
			code, inner = 200, '<%sResponse xmlns="%s"><%sResult>%s</%sResult></%sResponse>' % (op, NS, op, escape(OPS[op](req)), op, op)
		else:
			code, inner = 500, '<soap:Fault><faultcode>soap:Client</faultcode><faultstring>Unknown operation %s</faultstring><detail/></soap:Fault>' % escape(req.tag)
		out = ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s"><soap:Body>%s</soap:Body></soap:Envelope>' % (SOAP, inner)).encode()
		self.send_response(code)
		self.send_header('Content-Type', 'text/xml; charset=utf-8')
		self.send_header('Content-Length', str(len(out)))
		self.end_headers()
		self.wfile.write(out)

ThreadingHTTPServer(('127.0.0.1', port), Handler).serve_forever()
