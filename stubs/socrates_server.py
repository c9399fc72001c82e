#!/usr/bin/env python3
"""Stand-in for the Socrates web service (not the real service), python3 standard library only.

Listens on 127.0.0.1 on any path. The operation is the SOAPAction header, else the first
element in the SOAP Body. It answers <op>Response holding <op>, with the request's fields
echoed, RETURN_CODE and RETURN_MESSAGE, and a new SESSION_ID for session_begin*.
RETURN_CODE is 0, or --code N for every operation but checkWSSoc.

    python3 stubs/socrates_server.py [--port 8765] [--code 0]
"""
import argparse
import itertools
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

SESSIONS = itertools.count(1)


def local(tag):
    return tag.rsplit('}', 1)[-1]


def answer(body, action, code):
    try:
        root = ET.fromstring(body)
    except ET.ParseError:
        root = None
    operation = None
    if root is not None:
        bodies = [e for e in root.iter() if local(e.tag) == 'Body']
        if bodies and len(bodies[0]):
            operation = bodies[0][0]
    name = action or (local(operation.tag) if operation is not None else 'unknown')
    fields = ''
    if operation is not None:
        for field in operation.iter():
            if field is not operation and len(field) == 0:
                fields += '<%s>%s</%s>' % (local(field.tag), escape(field.text or ''), local(field.tag))
    if name.startswith('session_begin'):
        fields += '<SESSION_ID>%d</SESSION_ID>' % next(SESSIONS)
    if name == 'checkWSSoc':
        code = 0
    message = 'Mensaje OK' if code == 0 else 'Error %d del servicio' % code
    return ('<?xml version="1.0" encoding="utf-8"?>'
            '<SOAP-ENV:Envelope xmlns:SOAP-ENV="http://schemas.xmlsoap.org/soap/envelope/">'
            '<SOAP-ENV:Body><ns1:%sResponse xmlns:ns1="http://tempuri.org"><%s>%s'
            '<RETURN_CODE>%d</RETURN_CODE><RETURN_MESSAGE>%s</RETURN_MESSAGE>'
            '</%s></ns1:%sResponse></SOAP-ENV:Body></SOAP-ENV:Envelope>'
            % (name, name, fields, code, message, name, name))


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length') or 0))
        action = (self.headers.get('SOAPAction') or '').strip('"')
        text = answer(body, action, self.server.code).encode('utf-8')
        self.send_response(200)
        self.send_header('Content-Type', 'text/xml; charset=utf-8')
        self.send_header('Content-Length', str(len(text)))
        self.end_headers()
        self.wfile.write(text)

    def log_message(self, fmt, *args):
        print('%s %s' % (self.path, self.headers.get('SOAPAction')), flush=True)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument('--port', type=int, default=8765)
    parser.add_argument('--code', type=int, default=0, help='RETURN_CODE of every answer but checkWSSoc')
    args = parser.parse_args()
    server = ThreadingHTTPServer(('127.0.0.1', args.port), Handler)
    server.code = args.code
    print('Socrates stand-in on 127.0.0.1:%d, RETURN_CODE %d' % (args.port, args.code), flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
