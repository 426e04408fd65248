#!/usr/bin/env bash
# POP3 server for the e-mail tests and tries: Debian's dovecot-pop3d on 127.0.0.1:110, no TLS, one user
# mailtest / mailtest whose Maildir is /var/lib/dravator-mail/mailtest (a test puts a message there by
# writing a file into its new/ folder). Run as root; running it again restarts the server with an empty mailbox.
set -euo pipefail

export DEBIAN_FRONTEND=noninteractive
dpkg -s dovecot-pop3d > /dev/null 2>&1 || apt-get install -y -qq dovecot-pop3d > /dev/null

CONF=/etc/dovecot/dravator.conf
HOME_DIR=/var/lib/dravator-mail
MAILDIR=$HOME_DIR/mailtest

# the system user that owns the mailbox (dovecot does not read mail as root)
id dravatormail > /dev/null 2>&1 || useradd --system --no-create-home --shell /usr/sbin/nologin dravatormail

# passdb: the test user with a plain password
echo 'mailtest:{PLAIN}mailtest' > /etc/dovecot/dravator.passwd
chmod 0640 /etc/dovecot/dravator.passwd
chgrp dovecot /etc/dovecot/dravator.passwd

cat > $CONF <<EOF
protocols = pop3
listen = 127.0.0.1
base_dir = /run/dovecot-dravator
log_path = /var/log/dovecot-dravator.log
ssl = no
disable_plaintext_auth = no
auth_mechanisms = plain login
auth_failure_delay = 0
first_valid_uid = 100
mail_location = maildir:~
pop3_uidl_format = %08Xu%08Xv
passdb {
  driver = passwd-file
  args = scheme=PLAIN username_format=%u /etc/dovecot/dravator.passwd
}
userdb {
  driver = static
  args = uid=dravatormail gid=dravatormail home=$HOME_DIR/%u
}
service pop3-login {
  inet_listener pop3 {
    address = 127.0.0.1
    port = 110
  }
  inet_listener pop3s {
    port = 0
  }
}
EOF

# stop a running instance, empty the mailbox
if [ -f /run/dovecot-dravator/master.pid ] && kill -0 "$(cat /run/dovecot-dravator/master.pid)" 2> /dev/null; then
  dovecot -c $CONF stop
  for i in $(seq 1 20); do [ -f /run/dovecot-dravator/master.pid ] || break; sleep 0.5; done
fi
rm -rf $MAILDIR
mkdir -p $MAILDIR/new $MAILDIR/cur $MAILDIR/tmp
chown -R dravatormail: $HOME_DIR
chmod 0777 $MAILDIR/new $MAILDIR/cur $MAILDIR/tmp

dovecot -c $CONF
for i in $(seq 1 20); do (exec 3<> /dev/tcp/127.0.0.1/110) 2> /dev/null && break; sleep 0.5; done
