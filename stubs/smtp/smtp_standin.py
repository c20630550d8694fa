#!/usr/bin/python3
# Stand-in for the mail server that sendMail (src/MainForm.StockFileValidationAndMail.cs) sends through.
# Debian's python3-aiosmtpd does the SMTP work: it listens on 127.0.0.1:<port>, offers STARTTLS
# with the localhost certificate that make_cert.sh makes, accepts any AUTH LOGIN/PLAIN login
# (only after STARTTLS), and writes each message as a .eml file into <mail folder>, headed by an
# X-Rcpt-To line with the envelope's recipients (the RCPT TO addresses), as a delivering server
# records them.
# Run it with Debian's Python, which has the package:
#   /usr/bin/python3 smtp_standin.py <port> <mail folder> <cert folder>
# It prints "listening on 127.0.0.1:<port>" when ready and stops on SIGTERM or SIGINT.

import itertools
import os
import signal
import ssl
import sys
import threading
import time
import warnings

try:
    from aiosmtpd.controller import Controller
    from aiosmtpd.smtp import AuthResult
except ImportError:
    sys.exit("aiosmtpd is missing: install python3-aiosmtpd and run this with /usr/bin/python3")


class SaveToFolder:
    def __init__(self, folder):
        self.folder = folder
        self.counter = itertools.count(1)

    async def handle_DATA(self, server, session, envelope):
        name = "%d-%04d" % (time.time_ns(), next(self.counter))
        temp_path = os.path.join(self.folder, name + ".tmp")
        with open(temp_path, "wb") as f:
            f.write(("X-Rcpt-To: %s\r\n" % ", ".join(envelope.rcpt_tos)).encode("ascii"))
            f.write(envelope.original_content)
        # Renamed only when complete, so a reader never sees half a message.
        os.replace(temp_path, os.path.join(self.folder, name + ".eml"))
        return "250 Message accepted for delivery"


def accept_any_login(server, session, envelope, mechanism, auth_data):
    return AuthResult(success=True)


def main():
    if len(sys.argv) != 4:
        sys.exit("usage: smtp_standin.py <port> <mail folder> <cert folder>")
    port = int(sys.argv[1])
    mail_folder = os.path.abspath(sys.argv[2])
    cert_folder = sys.argv[3]
    os.makedirs(mail_folder, exist_ok=True)

    tls_context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
    tls_context.load_cert_chain(os.path.join(cert_folder, "localhost.crt"),
                                os.path.join(cert_folder, "localhost.key"))
    # Mono's SmtpClient asks only for TLS 1.0 (SslProtocols.Default), which OpenSSL 3
    # refuses at its default security level.
    with warnings.catch_warnings():
        warnings.simplefilter("ignore", DeprecationWarning)
        tls_context.minimum_version = ssl.TLSVersion.TLSv1
    tls_context.set_ciphers("DEFAULT:@SECLEVEL=0")

    controller = Controller(SaveToFolder(mail_folder), hostname="127.0.0.1", port=port,
                            server_hostname="localhost", tls_context=tls_context,
                            require_starttls=True, auth_required=True, auth_require_tls=True,
                            authenticator=accept_any_login)
    controller.start()
    print("listening on 127.0.0.1:%d" % port, flush=True)

    stop = threading.Event()
    signal.signal(signal.SIGTERM, lambda signum, frame: stop.set())
    signal.signal(signal.SIGINT, lambda signum, frame: stop.set())
    stop.wait()
    controller.stop()


if __name__ == "__main__":
    main()
