#!/bin/bash
# Certificate for the mail server stand-in (smtp_standin.py), which stands in for the mail
# server that sendMail sends through with STARTTLS.
# Makes a self-signed certificate for localhost and 127.0.0.1 (localhost.crt, localhost.key)
# in the given folder, trusts it on this machine (update-ca-certificates) and copies the
# machine's trust into Mono's store (cert-sync), so that SmtpClient with EnableSsl accepts it.
# Needs root. Usage: make_cert.sh <cert folder>
set -e

if [ $# -ne 1 ]; then
    echo "usage: make_cert.sh <cert folder>" >&2
    exit 1
fi
folder="$1"
mkdir -p "$folder"

# Mono's TLS checks a host given as 127.0.0.1 against the DNS names only, hence DNS:127.0.0.1
# next to IP:127.0.0.1. A certificate already in the folder is kept; each new one gets its own
# subject, so Mono's store never holds two with one name.
if [ ! -f "$folder/localhost.crt" ] || [ ! -f "$folder/localhost.key" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 \
        -keyout "$folder/localhost.key" -out "$folder/localhost.crt" \
        -subj "/O=SMTP stand-in $(date +%s%N)/CN=localhost" \
        -addext "subjectAltName=DNS:localhost,IP:127.0.0.1,DNS:127.0.0.1" 2>/dev/null
fi

cp "$folder/localhost.crt" /usr/local/share/ca-certificates/smtp-standin-localhost.crt
update-ca-certificates >/dev/null
cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
