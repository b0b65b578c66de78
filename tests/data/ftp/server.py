# FTP server for the FTP task tests (Debian's python3-pyftpdlib, run with /usr/bin/python3):
#   server.py HOME USER PASSWORD MODE
# Serves HOME to USER on 127.0.0.1 at a free port, which it prints on its first line. MODE active
# refuses passive transfers, passive refuses active ones, tls requires explicit FTPS (AUTH TLS) on
# both channels with a self-signed certificate for 127.0.0.1 that it makes beside HOME:
# server.pem (certificate and key) and server.cer (the certificate, DER) for the client.
import logging, os, sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler, TLS_FTPHandler
from pyftpdlib.log import config_logging
from pyftpdlib.servers import FTPServer

home, user, password, mode = sys.argv[1:5]
handler = FTPHandler
if mode == "tls":
    from OpenSSL import crypto
    key = crypto.PKey()
    key.generate_key(crypto.TYPE_RSA, 2048)
    cert = crypto.X509()
    cert.get_subject().CN = "127.0.0.1"
    cert.set_serial_number(1)
    cert.gmtime_adj_notBefore(-60)
    cert.gmtime_adj_notAfter(86400)
    cert.set_issuer(cert.get_subject())
    cert.set_pubkey(key)
    cert.sign(key, "sha256")
    pem = os.path.join(os.path.dirname(home), "server.pem")
    with open(pem, "wb") as f:
        f.write(crypto.dump_certificate(crypto.FILETYPE_PEM, cert) + crypto.dump_privatekey(crypto.FILETYPE_PEM, key))
    with open(os.path.join(os.path.dirname(home), "server.cer"), "wb") as f:
        f.write(crypto.dump_certificate(crypto.FILETYPE_ASN1, cert))
    handler = TLS_FTPHandler
    handler.certfile = pem
    handler.tls_control_required = handler.tls_data_required = True
refused = ("PASV", "EPSV") if mode == "active" else ("PORT", "EPRT") if mode == "passive" else ()
handler.proto_cmds = {k: v for k, v in handler.proto_cmds.items() if k not in refused}
authorizer = DummyAuthorizer()
authorizer.add_user(user, password, home, perm="elradfmw")
handler.authorizer = authorizer
config_logging(level=logging.WARNING)
server = FTPServer(("127.0.0.1", 0), handler)
print(server.address[1], flush=True)
server.serve_forever()
