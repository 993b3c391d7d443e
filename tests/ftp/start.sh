#!/usr/bin/env bash
# Starts vsftpd on localhost:2121 for the Ftp tests (user dorranor, password dorranor-ftp; its certificate is not
# trusted), and on 2131 with TLS required, passive mode refused and a certificate that Mono's store (cert-sync) trusts
# (for Ftp by key). Needs root, vsftpd, openssl, mono.
set -e
cd "$(dirname "$0")"
(exec 3<>/dev/tcp/127.0.0.1/2131) 2>/dev/null && exit 0
id dorranor >/dev/null 2>&1 || useradd -m -s /bin/bash dorranor
echo dorranor:dorranor-ftp | chpasswd
mkdir -p /var/run/vsftpd/empty
pem=/etc/vsftpd-dorranor.pem
untrusted=/etc/vsftpd-dorranor-untrusted.pem
for p in $pem $untrusted; do
    [ -f $p ] || openssl req -x509 -newkey rsa:2048 -nodes -subj /CN=localhost -days 3650 -keyout $p -out $p 2>/dev/null
done
openssl x509 -in $pem -out /tmp/vsftpd-dorranor.crt && cert-sync --user /tmp/vsftpd-dorranor.crt >/dev/null
/usr/sbin/vsftpd "$PWD/vsftpd.conf" -orsa_cert_file=$untrusted
/usr/sbin/vsftpd "$PWD/vsftpd.conf" -orsa_cert_file=$pem -olisten_port=2131 -oforce_local_logins_ssl=YES -oforce_local_data_ssl=YES -opasv_enable=NO
for i in 1 2 3 4 5 6 7 8 9 10; do
    (exec 3<>/dev/tcp/127.0.0.1/2121 && exec 4<>/dev/tcp/127.0.0.1/2131) 2>/dev/null && exit 0
    sleep 0.2
done
echo "vsftpd did not start" >&2
exit 1
